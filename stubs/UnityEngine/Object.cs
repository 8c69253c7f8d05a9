// Stand-in for the engine's object model: objects that compare equal to null once destroyed, game
// objects with components, behaviours with coroutines, and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SN = System.Numerics;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661
    public class Object
    {
        internal bool _destroyed;

        public virtual string name { get; set; }

        /// <summary>A destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o == null);

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Instantiate(original, parent);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Host.Destroy(obj);

        public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // Marks the root of the hierarchy, so a child passed in keeps its whole hierarchy;
            // Unity acts only on root objects and warns when given a child.
            go.transform.root.gameObject._keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => Host.Live<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Host.Live<T>().ToArray();
    }
#pragma warning restore CS0660, CS0661

    public enum PrimitiveType
    {
        Quad
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _asset;
        internal bool _keep;
        internal bool _active = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            _components.Add(transform);
            Host._objects.Add(this);
            Host._version++;
        }

        public Transform transform { get; }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>False for prefabs and other assets, and for what lies under them.</summary>
        internal bool InScene => !_destroyed && !transform.root.gameObject._asset;

        public void SetActive(bool value)
        {
            _active = value;
            Host._version++;
            if (value)
            {
                Host.AwakeAll(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            Host._version++;
            if (component is MonoBehaviour behaviour)
            {
                Host.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        internal Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>A unit quad in the xy plane with a mesh, a renderer and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                triangles = new[] { 0, 2, 1, 2, 3, 1 }
            };
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting it runs no callback in this stub; in Unity, turning a MonoBehaviour off or on
        /// calls its OnDisable or OnEnable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool _awoken;
        [NonSerialized]
        internal bool _started;
        [NonSerialized]
        internal List<(string name, IEnumerator routine, int frame)> _coroutines;

        /// <summary>Runs the named method's iterator to its first yield, then one step a frame.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)Host.Method(GetType(), methodName).Invoke(this, null);
            if (routine.MoveNext())
            {
                _coroutines ??= new List<(string, IEnumerator, int)>();
                _coroutines.Add((methodName, routine, Time.frameCount));
            }
            return new Coroutine();
        }

        public void StopCoroutine(string methodName)
        {
            _coroutines?.RemoveAll(c => c.name == methodName);
        }
    }

    public class Coroutine
    {
    }

    public class WaitForEndOfFrame
    {
    }

    public class Transform : Component
    {
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        private Transform _parent;
        private SN.Matrix4x4 _matrix;
        private bool _matrixValid;
        internal readonly List<Transform> _children = new List<Transform>();

        internal Transform()
        {
        }

        internal SN.Matrix4x4 localToWorld
        {
            get
            {
                if (!_matrixValid)
                {
                    _matrix = SN.Matrix4x4.CreateScale(_localScale.N) * SN.Matrix4x4.CreateFromQuaternion(_localRotation.N) * SN.Matrix4x4.CreateTranslation(_localPosition.N);
                    if (_parent != null)
                    {
                        _matrix *= _parent.localToWorld;
                    }
                    _matrixValid = true;
                }
                return _matrix;
            }
        }

        private void Changed()
        {
            _matrixValid = false;
            foreach (Transform child in _children)
            {
                child.Changed();
            }
        }

        /// <summary>Setting it keeps the world pose.</summary>
        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        /// <summary>
        /// Internal here, while Unity's SetParent is public; outside this assembly only the parent
        /// setter, which keeps the world pose, can reparent.
        /// </summary>
        internal void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Vector3 s = lossyScale;
            _parent?._children.Remove(this);
            _parent = value;
            _parent?._children.Add(this);
            Host._version++;
            Changed();
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
            }
        }

        public Transform root => _parent == null ? this : _parent.root;

        /// <summary>
        /// Only direct children are matched, by their whole name; Unity's Transform.Find also takes
        /// a path such as "a/b" and walks down through the children.
        /// </summary>
        public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);

        public Vector3 localPosition
        {
            get => _localPosition;
            set
            {
                _localPosition = value;
                Changed();
            }
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set
            {
                _localRotation = value;
                Changed();
            }
        }

        public Vector3 localScale
        {
            get => _localScale;
            set
            {
                _localScale = value;
                Changed();
            }
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                if (_parent == null)
                {
                    return _localScale;
                }
                // Multiplies the parents' local scales axis by axis and ignores their rotations;
                // in Unity a rotated parent can mix the axes in lossyScale.
                Vector3 p = _parent.lossyScale;
                return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
            }
        }

        public Vector3 position
        {
            get => Vector3.From(localToWorld.Translation);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set
            {
                if (value.sqrMagnitude > 1e-10f)
                {
                    rotation = Quaternion.LookRotation(value);
                }
            }
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => Vector3.From(SN.Vector3.Transform(point.N, localToWorld));

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            SN.Matrix4x4.Invert(localToWorld, out SN.Matrix4x4 inverse);
            return Vector3.From(SN.Vector3.Transform(point.N, inverse));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 f = worldPosition - position;
            if (f.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(f, worldUp);
            }
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void Rotate(Vector3 eulers) => localRotation = _localRotation * Quaternion.Euler(eulers);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }
}
