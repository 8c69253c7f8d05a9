// Stand-in for the engine's physics: gravity on rigidbodies, raycasts against boxes and meshes,
// bodies kept on mesh ground with friction, and touch messages between overlapping colliders. No
// rotation integration and no push-apart.
using System;
using System.Collections.Generic;
using System.Linq;
using SN = System.Numerics;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int> { { "Default", 0 } };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Default is 0; each other name gets the next number from 8 up on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a name not defined in its tag manager; this stub knows only
            // Default and numbers any other name on first use, so the first new name gets 1 + 7 =
            // 8 and the next gets 9.
            if (!_layers.TryGetValue(layerName, out int layer))
            {
                layer = _layers.Count + 7;
                _layers.Add(layerName, layer);
            }
            return layer;
        }

        /// <summary>
        /// Because NameToLayer numbers unknown names, every name here sets a bit, where Unity skips
        /// names it does not know.
        /// </summary>
        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool freezeRotation { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
    }

    public enum PhysicMaterialCombine
    {
        Multiply
    }

    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public int triangleIndex;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        internal Collision(Collider other, ContactPoint contact)
        {
            collider = other;
            contacts = new[] { contact };
        }

        public Collider collider { get; }
        public ContactPoint[] contacts { get; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }

        public abstract Bounds bounds { get; }

        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>The first hit along the whole ray; false when the ray starts inside a box.</summary>
        internal abstract bool Raycast(Ray ray, out RaycastHit hit);
    }

    public class BoxCollider : Collider
    {
        private Bounds _local;
        private SN.Matrix4x4 _matrix;
        private SN.Matrix4x4 _inverse;
        private Bounds _bounds;

        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        private Bounds Local => new Bounds { min = center - size * 0.5f, max = center + size * 0.5f };

        /// <summary>World bounds and the inverse transform, kept until the box or its transform changes.</summary>
        private void Refresh()
        {
            SN.Matrix4x4 matrix = transform.localToWorld;
            Bounds local = Local;
            if (matrix == _matrix && local.min == _local.min && local.max == _local.max && _bounds.max != _bounds.min)
            {
                return;
            }
            _local = local;
            _matrix = matrix;
            SN.Matrix4x4.Invert(matrix, out _inverse);
            _bounds = Bounds.Around(local.Corners(), matrix);
        }

        public override Bounds bounds
        {
            get
            {
                Refresh();
                return _bounds;
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            Bounds b = Local;
            p = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y), Mathf.Clamp(p.z, b.min.z, b.max.z));
            return transform.TransformPoint(p);
        }

        internal override bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            if (!bounds.IntersectRay(ray, out _, out _))
            {
                return false;
            }
            // The local direction keeps its length, so distances along it stay world distances.
            var local = new Ray
            {
                origin = Vector3.From(SN.Vector3.Transform(ray.origin.N, _inverse)),
                direction = Vector3.From(SN.Vector3.TransformNormal(ray.direction.N, _inverse))
            };
            Bounds b = _local;
            if (b.Contains(local.origin) || !b.IntersectRay(local, out float distance, out Vector3 normal))
            {
                return false;
            }
            hit = new RaycastHit { point = ray.GetPoint(distance), normal = transform.rotation * normal, distance = distance, collider = this };
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh _worldMesh;
        private int _worldVersion;
        private SN.Matrix4x4 _worldMatrix;
        private Vector3[] _world;
        private Bounds _worldBounds;

        public Mesh sharedMesh { get; set; }

        /// <summary>The mesh's vertices in world space, kept until the mesh or the transform changes.</summary>
        private void Refresh()
        {
            SN.Matrix4x4 matrix = transform.localToWorld;
            if (_worldMesh == sharedMesh && _worldVersion == sharedMesh._version && _worldMatrix == matrix)
            {
                return;
            }
            _worldMesh = sharedMesh;
            _worldVersion = sharedMesh._version;
            _worldMatrix = matrix;
            _world = sharedMesh.vertices.Select(v => Vector3.From(SN.Vector3.Transform(v.N, matrix))).ToArray();
            _worldBounds = Bounds.Around(_world, SN.Matrix4x4.Identity);
        }

        public override Bounds bounds
        {
            get
            {
                Refresh();
                return _worldBounds;
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            // Clamps to the axis-aligned world bounds, not to the mesh; Unity's ClosestPoint finds
            // a point on the mesh and needs the mesh to be convex.
            Bounds b = bounds;
            return new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
        }

        internal override bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null || !bounds.IntersectRay(ray, out _, out _))
            {
                return false;
            }
            int[] triangles = sharedMesh.triangles;
            hit.distance = float.MaxValue;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = _world[triangles[i]];
                Vector3 b = _world[triangles[i + 1]];
                Vector3 c = _world[triangles[i + 2]];
                if (Triangle(ray, a, b, c, out float distance) && distance < hit.distance)
                {
                    hit.distance = distance;
                    hit.triangleIndex = i / 3;
                    hit.normal = Vector3.Cross(b - a, c - a).normalized;
                }
            }
            if (hit.distance == float.MaxValue)
            {
                return false;
            }
            // Hits come from both faces, with the normal turned against the ray; Unity's raycasts
            // miss the back faces of a mesh by default.
            if (Vector3.Dot(hit.normal, ray.direction) > 0f)
            {
                hit.normal = -hit.normal;
            }
            hit.point = ray.GetPoint(hit.distance);
            hit.collider = this;
            return true;
        }

        private static bool Triangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (MathF.Abs(det) < 1e-9f)
            {
                return false;
            }
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(ray.direction, q) / det;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            distance = Vector3.Dot(e2, q) / det;
            return distance >= 0f;
        }
    }

    public static class Physics
    {
        private static readonly Vector3 _gravity = new Vector3(0f, -9.81f, 0f);
        private const float ContactOffset = 0.01f;
        private const float Friction = 0.6f;
        private static HashSet<(Collider, Collider)> _touches = new HashSet<(Collider, Collider)>();
        private static readonly HashSet<(int, int)> _ignored = new HashSet<(int, int)>();

        private static List<Collider> Colliders() => Host.Live<Collider>().Where(c => c.enabled).ToList();

        /// <summary>The nearest hit on an enabled collider of an active object whose layer is in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~0)
        {
            // The default mask ~0 takes in every layer, where Unity's default leaves out the
            // Ignore Raycast layer.
            return Raycast(ray, out hitInfo, maxDistance, layerMask, Host.Live<Collider>().Where(c => c.enabled));
        }

        private static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, IEnumerable<Collider> colliders)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in colliders)
            {
                if ((layerMask & 1 << c.gameObject.layer) != 0 && c.Raycast(ray, out RaycastHit hit) && hit.distance <= maxDistance && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Keeps colliders of the two layers from touching, as the project settings do; raycasts still see them.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignored.Add((layer1, layer2));
                _ignored.Add((layer2, layer1));
            }
            else
            {
                _ignored.Remove((layer1, layer2));
                _ignored.Remove((layer2, layer1));
            }
        }

        internal static void Reset()
        {
            _touches.Clear();
            _ignored.Clear();
        }

        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            List<Collider> meshes = colliders.Where(c => c is MeshCollider).ToList();
            var touches = new Dictionary<(Collider, Collider), ContactPoint>();

            foreach (Rigidbody body in Host.Live<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.velocity += _gravity * dt;
                body.transform.position += body.velocity * dt;

                // A body that has sunk below mesh ground is set back onto it.
                Collider own = body.GetComponent<Collider>();
                if (own == null || !own.enabled || own.isTrigger)
                {
                    continue;
                }
                Bounds b = own.bounds;
                var down = new Ray(new Vector3(b.center.x, b.max.y + 1f, b.center.z), Vector3.down);
                // Mesh ground is found with the all-layers mask and without checking
                // IgnoreLayerCollision, and trigger meshes count as ground too, so a body still
                // lands on them, unlike in Unity.
                if (Raycast(down, out RaycastHit ground, Mathf.Infinity, ~0, meshes) && ground.point.y >= b.min.y - ContactOffset)
                {
                    // Sliding on the ground loses speed to the engine's default friction.
                    Vector3 v = body.velocity;
                    Vector3 slide = new Vector3(v.x, 0f, v.z);
                    slide = Vector3.ClampMagnitude(slide, Mathf.Max(0f, slide.magnitude - Friction * -_gravity.y * dt));
                    body.velocity = new Vector3(slide.x, v.y, slide.z);
                    if (ground.point.y > b.min.y)
                    {
                        body.transform.position += Vector3.up * (ground.point.y - b.min.y);
                        v = body.velocity;
                        if (v.y < 0f)
                        {
                            // Only the body's own bounciness is used, ignoring the ground's
                            // material and bounceCombine, which Unity uses to mix the two.
                            v.y *= -(own.material == null ? 0f : own.material.bounciness);
                        }
                        body.velocity = v;
                    }
                    touches[(own, ground.collider)] = new ContactPoint { point = ground.point, normal = ground.normal };
                }
            }

            List<Collider> others = colliders.Where(c => !(c is MeshCollider)).ToList();
            Bounds[] bounds = others.Select(c => c.bounds).ToArray();
            bool[] bodies = others.Select(c => c.GetComponent<Rigidbody>() != null).ToArray();
            for (int i = 0; i < others.Count; i++)
            {
                for (int j = i + 1; j < others.Count; j++)
                {
                    if ((bodies[i] || bodies[j]) && others[i].gameObject != others[j].gameObject && bounds[i].Intersects(bounds[j]) && !_ignored.Contains((others[i].gameObject.layer, others[j].gameObject.layer)))
                    {
                        Vector3 normal = (bounds[i].center - bounds[j].center).normalized;
                        touches[(others[i], others[j])] = new ContactPoint { point = (bounds[i].center + bounds[j].center) * 0.5f, normal = normal };
                    }
                }
            }

            HashSet<(Collider, Collider)> before = _touches;
            _touches = new HashSet<(Collider, Collider)>(touches.Keys);
            foreach (KeyValuePair<(Collider, Collider), ContactPoint> touch in touches)
            {
                if (!before.Contains(touch.Key))
                {
                    Send(touch.Key.Item1, touch.Key.Item2, touch.Value, true);
                }
            }
            foreach ((Collider, Collider) pair in before)
            {
                if (!touches.ContainsKey(pair) && pair.Item1 && pair.Item2)
                {
                    Send(pair.Item1, pair.Item2, default, false);
                }
            }
        }

        /// <summary>The contact normal points from b toward a; b hears it reversed.</summary>
        private static void Send(Collider a, Collider b, ContactPoint contact, bool enter)
        {
            if (a.isTrigger || b.isTrigger)
            {
                // Triggers get only OnTriggerEnter: there is no OnTriggerExit and no Stay message
                // here, though Unity sends them as well.
                if (enter)
                {
                    Host.SendAll(a.gameObject, "OnTriggerEnter", b);
                    Host.SendAll(b.gameObject, "OnTriggerEnter", a);
                }
                return;
            }
            string message = enter ? "OnCollisionEnter" : "OnCollisionExit";
            Host.SendAll(a.gameObject, message, new Collision(b, contact));
            Host.SendAll(b.gameObject, message, new Collision(a, new ContactPoint { point = contact.point, normal = -contact.normal }));
        }
    }
}
