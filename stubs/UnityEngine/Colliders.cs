// Stand-in for the Unity engine: colliders (world bounds only; no physics engine).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds
        {
            get
            {
                if (!Sphere(out Vector3 c, out float r)) return BoxBounds();
                Vector3 e = new Vector3(r, r, r);
                return new Bounds { min = c - e, max = c + e };
            }
        }

        internal virtual Bounds BoxBounds() => new Bounds(transform.position, Vector3.zero);

        internal virtual bool Sphere(out Vector3 c, out float r) { c = Vector3.zero; r = 0f; return false; }

        internal bool SphereAt(Vector3 center, float radius, out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            float s = Mathf.Max((transform.TransformPoint(center + Vector3.right) - c).magnitude,
                Mathf.Max((transform.TransformPoint(center + Vector3.up) - c).magnitude, (transform.TransformPoint(center + Vector3.forward) - c).magnitude));
            r = radius * s;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds BoxBounds()
        {
            Bounds b = new Bounds { min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue) };
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) / 2f);
                b.min = new Vector3(Mathf.Min(b.min.x, p.x), Mathf.Min(b.min.y, p.y), Mathf.Min(b.min.z, p.z));
                b.max = new Vector3(Mathf.Max(b.max.x, p.x), Mathf.Max(b.max.y, p.y), Mathf.Max(b.max.z, p.z));
            }
            return b;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius { get; set; } = 0.5f;

        internal override bool Sphere(out Vector3 c, out float r) => SphereAt(center, radius, out c, out r);
    }

    public class WheelCollider : Collider
    {
        /// <summary>
        /// Bounds use a fixed radius of 0.5 around the transform here, whereas Unity's
        /// WheelCollider uses its own center and radius.
        /// </summary>
        internal override bool Sphere(out Vector3 c, out float r) => SphereAt(Vector3.zero, 0.5f, out c, out r);

        /// <summary>
        /// Returns the transform's pose unchanged in this stub; Unity gives the wheel's pose with
        /// suspension travel and spin applied.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }
    }
}
