// Stand-in for the engine's rendering: nothing is drawn. Materials keep the values set on them,
// meshes keep their arrays, the camera turns screen points into rays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Material()
        {
        }

        internal Material(Material source)
        {
            _values = new Dictionary<string, object>(source._values);
        }

        public void SetColor(string name, Color value) => _values[name] = value;
        public Color GetColor(string name) => _values.TryGetValue(name, out object v) ? (Color)v : default;
        public void SetFloat(string name, float value) => _values[name] = value;
        public float GetFloat(string name) => _values.TryGetValue(name, out object v) ? (float)v : 0f;
        public void SetTexture(string name, Texture value) => _values[name] = value;
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public static class Shader
    {
        /// <summary>Nothing is drawn, so no shader reads it.</summary>
        public static void SetGlobalFloat(string name, float value)
        {
        }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        internal int _version;

        public Vector3[] vertices
        {
            // Returns the stored array itself, unlike Unity, whose Mesh.vertices gives a fresh
            // copy on each read; writing into the result here changes the mesh without bumping
            // _version.
            get => _vertices;
            set
            {
                _vertices = value;
                _version++;
            }
        }

        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material _material;
        [NonSerialized]
        private bool _own;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_own)
                {
                    _material = _material == null ? new Material() : new Material(_material);
                    _own = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _own = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _weights = new Dictionary<int, float>();

        public float GetBlendShapeWeight(int index) => _weights.TryGetValue(index, out float w) ? w : 0f;

        public void SetBlendShapeWeight(int index, float value) => _weights[index] = value;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The screen size and field of view are fixed here, unlike Unity, where ScreenPointToRay
        /// uses the real screen and the camera's own fieldOfView.
        /// </summary>
        private const float ScreenWidth = 1280f;
        private const float ScreenHeight = 720f;
        private const float FieldOfView = 60f;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main => Host.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>A perspective ray from the camera through a pixel of the 1280 x 720 screen.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = MathF.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / ScreenWidth * 2f - 1f) * tan * ScreenWidth / ScreenHeight;
            float y = (position.y / ScreenHeight * 2f - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }
}
