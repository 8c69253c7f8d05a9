using System.Collections.Generic;
using UnityEngine;

namespace Quadavik.Shooter {
  /// <summary>
  /// One grid cell of ground. Heights come from layered Perlin noise whose samples and layer count
  /// depend on the world point alone, so neighbouring chunks meet without seams wherever they are
  /// moved; toxic patches are green with no blue in the vertex colours, and holes sink craters into
  /// the ground.
  /// </summary>
  public class TerrainChunk : MonoBehaviour {
    /// <summary>
    /// Quads along each side of the cell.
    /// </summary>
    private const int Resolution = 10;

    /// <summary>
    /// Layers beyond this are finer than a few vertex spacings.
    /// </summary>
    private const int MaxIterations = 4;

    [SerializeField]
    private float _baseHeight = 4f;

    /// <summary>
    /// Broad, low hills: with every layer their slope stays under about one in six, where the
    /// tilted rays of Mover's ground check still meet the ground within its 1.25 units.
    /// </summary>
    [SerializeField]
    private float _amplitude = 3f;

    [SerializeField]
    private float _frequency = 0.01f;

    [SerializeField]
    private float _toxicFrequency = 0.02f;

    [SerializeField]
    private float _toxicThreshold = 0.7f;

    [SerializeField]
    private float _holeRadius = 3f;

    [SerializeField]
    private float _holeDepth = 1.5f;

    private float _zConst = Mathf.Sin(Mathf.PI/3);

    private List<Vector3> _holes = new List<Vector3>();

    private Mesh _mesh;

    private bool _pending;

    public System.Action OnBuild;

    /// <summary>
    /// Takes the cell's distance from the origin, which GetHeight measures for each vertex instead,
    /// so that both chunks of an edge agree.
    /// </summary>
    public void SetIterations(float iterations) {
    }

    public void ClearHoles() {
      _holes.Clear();
    }

    public void AddHole(Vector3 position) {
      _holes.Add(position);
    }

    /// <summary>
    /// Builds at once on the first pass, otherwise in this chunk's next Update.
    /// </summary>
    public void UpdateMesh(bool first = false) {
      if(first) {
        Build();
      } else {
        _pending = true;
      }
    }

    void Update() {
      if(_pending) {
        _pending = false;
        Build();
      }
    }

    private void Build() {
      int side = Resolution + 1;
      Vector3[] vertices = new Vector3[side*side];
      Color[] colors = new Color[side*side];
      Vector3 size = new Vector3(10, 0, 10*_zConst);

      for(int z = 0; z < side; z++) {
        for(int x = 0; x < side; x++) {
          Vector3 local = new Vector3(x/(float)Resolution - 0.5f, 0, z/(float)Resolution - 0.5f).Multiply(size);
          Vector3 world = transform.position + local;
          local.y = GetHeight(world);
          vertices[z*side + x] = local;
          colors[z*side + x] = IsToxic(world) ? new Color(0.1f, 0.9f, 0f) : new Color(0.3f, 0.25f, 0.4f);
        }
      }

      if(_mesh == null) {
        _mesh = new Mesh();
        _mesh.vertices = vertices;
        // The grid's triangles never change, only its heights and colours.
        int[] triangles = new int[Resolution*Resolution*6];
        int t = 0;
        for(int z = 0; z < Resolution; z++) {
          for(int x = 0; x < Resolution; x++) {
            int a = z*side + x;
            int[] quad = { a, a + side, a + 1, a + side, a + side + 1, a + 1 };
            quad.CopyTo(triangles, t);
            t += 6;
          }
        }
        _mesh.triangles = triangles;
      }
      _mesh.vertices = vertices;
      _mesh.colors = colors;
      GetComponent<MeshFilter>().mesh = _mesh;
      GetComponent<MeshCollider>().sharedMesh = _mesh;

      if(OnBuild != null) {
        OnBuild();
      }
    }

    /// <summary>
    /// Each layer has twice the frequency and half the amplitude of the one before; the point's
    /// distance from the origin in cells gives one layer there, one more per cell out, the last
    /// weighted by its fraction. Each hole within its radius sinks the ground, deepest at its centre.
    /// </summary>
    private float GetHeight(Vector3 world) {
      float height = _baseHeight;
      float amplitude = _amplitude;
      float frequency = _frequency;
      float iterations = new Vector2(world.x/10, world.z/(10*_zConst)).magnitude + 1;
      for(int i = 0; i < MaxIterations && i < iterations; i++) {
        height += (Mathf.PerlinNoise(world.x*frequency, world.z*frequency) - 0.5f)*amplitude*Mathf.Clamp01(iterations - i);
        amplitude *= 0.5f;
        frequency *= 2;
      }

      foreach (Vector3 hole in _holes) {
        Vector3 offset = world - hole;
        offset.y = 0;
        float distance = offset.magnitude/_holeRadius;
        if(distance < 1) {
          height -= _holeDepth*(1 - distance*distance);
        }
      }
      return height;
    }

    private bool IsToxic(Vector3 world) {
      return Mathf.PerlinNoise(world.x*_toxicFrequency + 100, world.z*_toxicFrequency + 100) > _toxicThreshold;
    }
  }
}
