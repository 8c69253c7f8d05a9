using UnityEngine;

namespace Quadavik.Shooter {
  public static class Vector3Extensions {
    /// <summary>
    /// Component by component product, e.g. a grid index times the cell size.
    /// </summary>
    public static Vector3 Multiply(this Vector3 a, Vector3 b) {
      return new Vector3(a.x*b.x, a.y*b.y, a.z*b.z);
    }
  }
}
