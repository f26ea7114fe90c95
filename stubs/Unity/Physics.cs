// Stand-in for Unity: layers and 2D physics queries (Physics2D.Raycast against polygon and box colliders in
// world space, with layer masks).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // the project's layer list (TagManager)
        static readonly string[] sLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Enemy", "Shied", "SpecialShield" };
        public static int NameToLayer(string layerName) { return Array.IndexOf(sLayers, layerName); }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;

        // the outline in world space
        internal virtual Vector2[] WorldPoints() { return new Vector2[0]; }

        public Bounds bounds
        {
            get
            {
                var pts = WorldPoints();
                if (pts.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 min = pts[0], max = pts[0];
                foreach (var p in pts)
                {
                    min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                    max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
                }
                return new Bounds((Vector3)((min + max) / 2) + new Vector3(0, 0, transform.position.z), max - min);
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];
        internal override Vector2[] WorldPoints()
        {
            var result = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++) result[i] = transform.TransformPoint(points[i] + offset);
            return result;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2[] WorldPoints()
        {
            Vector2 h = size / 2;
            return new Vector2[]
            {
                transform.TransformPoint(offset + new Vector2(-h.x, -h.y)), transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
                transform.TransformPoint(offset + new Vector2(h.x, h.y)), transform.TransformPoint(offset + new Vector2(-h.x, h.y))
            };
        }
    }

    /// <summary>
    /// Holds only the collider, point and distance, while Unity's hit also reports the surface
    /// normal, the fraction and more.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            var dir = direction.normalized;
            foreach (var col in Engine.sColliders)
            {
                // Collider2D has no isTrigger here, so every enabled collider on an active object
                // in the mask can be hit; Unity can skip triggers through
                // Physics2D.queriesHitTriggers.
                if (!col.enabled || (layerMask & (1 << col.gameObject.layer)) == 0 || !col.gameObject.activeInHierarchy) continue;
                var pts = col.WorldPoints();
                if (pts.Length < 3) continue;
                float t = Inside(pts, origin) ? 0 : Cast(pts, origin, dir);
                if (t <= distance && t < best.distance)
                {
                    best = new RaycastHit2D { collider = col, distance = t, point = origin + dir * t };
                }
            }
            return best.collider != null ? best : new RaycastHit2D();
        }

        static bool Inside(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
                    p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        // distance along the ray to the nearest edge, or infinity
        static float Cast(Vector2[] poly, Vector2 o, Vector2 d)
        {
            float best = float.PositiveInfinity;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[j], e = poly[i] - poly[j];
                float den = d.x * e.y - d.y * e.x;
                if (Math.Abs(den) < 1e-9f) continue;
                Vector2 ao = a - o;
                float t = (ao.x * e.y - ao.y * e.x) / den;
                float u = (ao.x * d.y - ao.y * d.x) / den;
                if (t >= 0 && u >= 0 && u <= 1 && t < best) best = t;
            }
            return best;
        }
    }
}
