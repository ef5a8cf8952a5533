// Stand-in for Unity's Physics raycasts against box and sphere colliders (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 o, d;
        public Ray(Vector3 origin, Vector3 direction) { o = origin; d = direction.normalized; }
        public Vector3 origin { get { return o; } set { o = value; } }
        public Vector3 direction { get { return d; } set { d = value.normalized; } }
    }

    /// <summary>
    /// Only the collider, its transform and the distance exist here; Unity's RaycastHit also gives
    /// the point, normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        internal bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        // Distance along the ray to where it enters the collider, or -1.
        internal virtual float Intersect(Ray ray) { return -1f; }
    }

    // 2D colliders only exist to be looked up and switched (no 2D physics here).
    public class Collider2D : Behaviour { }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        BoxCollider() { }

        // Slab test in the box's local space (the ray parameter is the same in both spaces).
        internal override float Intersect(Ray ray)
        {
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - size[i] / 2f, hi = center[i] + size[i] / 2f;
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo || o[i] > hi) return -1f; continue; }
                float a = (lo - o[i]) / d[i], b = (hi - o[i]) / d[i];
                if (a > b) { float s = a; a = b; b = s; }
                tmin = Math.Max(tmin, a); tmax = Math.Min(tmax, b);
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        SphereCollider() { }

        internal override float Intersect(Ray ray)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 m = ray.origin - transform.TransformPoint(center);
            float b = Vector3.Dot(m, ray.direction), c = Vector3.Dot(m, m) - r * r;
            if (c > 0f && b > 0f) return -1f;
            float disc = b * b - c;
            if (disc < 0f) return -1f;
            return Math.Max(0f, -b - (float)Math.Sqrt(disc));
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float distance) { return RaycastAll(ray, distance, DefaultRaycastLayers); }
        // Every enabled collider of an active scene object on the mask that the ray meets within distance.
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject g in Engine.sceneObjects.ToArray())
            {
                if (g.destroyed || (layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy) continue;
                foreach (Component c in g.components)
                {
                    Collider col = c as Collider;
                    if (col == null || col.destroyed || !col.isEnabled) continue;
                    float t = col.Intersect(ray);
                    // A ray that starts inside a box or sphere hits it at distance 0 here, while
                    // Unity's raycasts skip colliders that contain the ray's origin.
                    if (t >= 0f && t <= distance) hits.Add(new RaycastHit { collider = col, distance = t });
                }
            }
            return hits.ToArray();
        }
    }
}
