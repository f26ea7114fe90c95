// Stand-in for the Slicer2D asset: the Slicer2D component and its static slicers. Each call cuts every active
// object carrying an enabled Slicer2D and a PolygonCollider2D whose polygon the cut really crosses, with
// Clipper2 for the polygon operations (in world space). Each piece becomes a copy of the object (Instantiate)
// with the piece as its collider points and mesh in local space; the original is destroyed.
using System;
using System.Collections.Generic;
using Clipper2Lib;
using UnityEngine;

public class Slicer2D : MonoBehaviour
{
    const int Precision = 6;
    [NonSerialized] bool mSliced;

    // splits along the segment when it crosses the polygon (both ends outside) into two or more pieces
    public static List<Slice2D> LinearSliceAll(Pair2f slice, Slice2DLayer layer = null)
    {
        // The layer argument is ignored here and in the other slicers: every enabled slicer in the
        // scene is tried, while the asset uses the layer to choose which objects to cut.
        return SliceAll((polygon, path) =>
        {
            Vector2f a = slice.A, b = slice.B;
            double dx = b.x - a.x, dy = b.y - a.y, length = Math.Sqrt(dx * dx + dy * dy);
            var pieces = new PathsD();
            if (length < 1e-6 || polygon.PointInPoly(a) || polygon.PointInPoly(b)) return pieces;
            dx /= length;
            dy /= length;
            double size = Extent(path, a) + length + 1;
            for (int side = -1; side <= 1; side += 2)
            {
                double nx = -dy * side * size, ny = dx * side * size, ex = dx * size, ey = dy * size;
                pieces.AddRange(Op(ClipType.Intersection, path, Path(a.x - ex, a.y - ey, a.x + ex, a.y + ey,
                    a.x + ex + nx, a.y + ey + ny, a.x - ex + nx, a.y - ey + ny)));
            }
            return pieces;
        });
    }

    // a closed outline (last point repeats the first): the parts outside it, then the parts inside it
    public static List<Slice2D> ComplexSliceAll(List<Vector2f> slice, Slice2DLayer layer = null)
    {
        var shape = new PathD();
        foreach (var p in slice) shape.Add(new PointD(p.x, p.y));
        if (shape.Count > 1 && shape[0] == shape[shape.Count - 1]) shape.RemoveAt(shape.Count - 1);
        return SliceAll((polygon, path) =>
        {
            var pieces = new PathsD();
            if (shape.Count < 3) return pieces;
            pieces.AddRange(Op(ClipType.Difference, path, shape));
            pieces.AddRange(Op(ClipType.Intersection, path, shape));
            return pieces;
        });
    }

    // wedges around the point (6 to 8 radial cuts from a random angle) when the point is inside
    public static List<Slice2D> ExplodingSliceAll(Vector2f point, Slice2DLayer layer = null)
    {
        return SliceAll((polygon, path) =>
        {
            var pieces = new PathsD();
            if (!polygon.PointInPoly(point)) return pieces;
            int count = UnityEngine.Random.Range(6, 9);
            double start = UnityEngine.Random.Range(0f, 360f) * Math.PI / 180, step = 2 * Math.PI / count;
            double size = 2 * Extent(path, point) + 1;
            for (int i = 0; i < count; i++)
            {
                double a0 = start + i * step, a1 = a0 + step;
                pieces.AddRange(Op(ClipType.Intersection, path, Path(point.x, point.y,
                    point.x + Math.Cos(a0) * size, point.y + Math.Sin(a0) * size, point.x + Math.Cos(a1) * size, point.y + Math.Sin(a1) * size)));
            }
            return pieces;
        });
    }

    static List<Slice2D> SliceAll(Func<Polygon2D, PathD, PathsD> cut)
    {
        var result = new List<Slice2D>();
        foreach (var slicer in FindObjectsOfType<Slicer2D>())
        {
            var collider = slicer.GetComponent<PolygonCollider2D>();
            if (slicer.mSliced || !slicer.enabled || collider == null || collider.points.Length < 3) continue;
            var polygon = Polygon2D.CreateFromCollider(slicer.gameObject).ToWorldSpace(slicer.transform);
            var path = new PathD();
            foreach (var p in polygon.pointsList) path.Add(new PointD(p.x, p.y));
            double minArea = Math.Max(Math.Abs(Clipper.Area(path)) * 1e-4, 1e-6);
            var pieces = cut(polygon, path).FindAll(p => Math.Abs(Clipper.Area(p)) > minArea);
            if (pieces.Count >= 2) result.Add(slicer.Perform(pieces));
        }
        return result;
    }

    Slice2D Perform(List<PathD> pieces)
    {
        var slice = new Slice2D();
        var t = transform;
        var collider = GetComponent<PolygonCollider2D>();
        foreach (var piece in pieces)
        {
            var copy = Instantiate(gameObject, t.parent);
            copy.name = name;
            copy.transform.localPosition = t.localPosition;
            copy.transform.localRotation = t.localRotation;
            copy.transform.localScale = t.localScale;
            var world = new Polygon2D();
            var vertices = new Vector3[piece.Count];
            var points = new Vector2[piece.Count];
            for (int i = 0; i < piece.Count; i++)
            {
                world.pointsList.Add(new Vector2f((float)piece[i].x, (float)piece[i].y));
                var local = t.InverseTransformPoint(new Vector3((float)piece[i].x, (float)piece[i].y, t.position.z));
                vertices[i] = new Vector3(local.x, local.y, 0);
                points[i] = (Vector2)vertices[i] - collider.offset;
            }
            copy.GetComponent<PolygonCollider2D>().points = points;
            var filter = copy.GetComponent<MeshFilter>();
            if (filter != null)
            {
                var mesh = new Mesh { vertices = vertices, triangles = Triangulate(points) };
                mesh.RecalculateBounds();
                filter.mesh = mesh;
            }
            slice.polygons.Add(world);
            slice.gameObjects.Add(copy);
        }
        mSliced = true;
        collider.enabled = false;
        Destroy(gameObject);
        return slice;
    }

    // a boolean operation whose pieces come back as simple polygons: a piece with holes is split through them
    static PathsD Op(ClipType type, PathD subject, PathD clip) { return Op(type, new PathsD { subject }, clip); }
    static PathsD Op(ClipType type, PathsD subject, PathD clip)
    {
        var tree = new PolyTreeD();
        Clipper.BooleanOp(type, subject, new PathsD { clip }, tree, FillRule.NonZero, Precision);
        var result = new PathsD();
        Collect(tree, result);
        return result;
    }

    static void Collect(PolyPathD parent, PathsD result)
    {
        for (int i = 0; i < parent.Count; i++)
        {
            var outer = parent[i];
            if (outer.Count == 0)
            {
                result.Add(outer.Polygon);
                continue;
            }
            var paths = new PathsD { outer.Polygon };
            double min = double.MaxValue, max = double.MinValue, size = Extent(outer.Polygon, new Vector2f()) + 1;
            for (int h = 0; h < outer.Count; h++)
            {
                paths.Add(outer[h].Polygon);
                Collect(outer[h], result);
            }
            foreach (var p in outer[0].Polygon)
            {
                min = Math.Min(min, p.x);
                max = Math.Max(max, p.x);
            }
            double x = (min + max) / 2;
            result.AddRange(Op(ClipType.Intersection, paths, Path(-size, -size, x, -size, x, size, -size, size)));
            result.AddRange(Op(ClipType.Intersection, paths, Path(x, -size, size, -size, size, size, x, size)));
        }
    }

    static PathD Path(params double[] xy) { return Clipper.MakePath(xy); }

    static double Extent(PathD path, Vector2f from)
    {
        double d = 0;
        foreach (var p in path) d = Math.Max(d, Math.Sqrt((p.x - from.x) * (p.x - from.x) + (p.y - from.y) * (p.y - from.y)));
        return d;
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }

    // ear clipping of a simple (possibly concave) polygon; triangles wound clockwise like Unity's 2D meshes
    static int[] Triangulate(Vector2[] p)
    {
        var left = new List<int>();
        float area = 0;
        for (int i = 0; i < p.Length; i++)
        {
            left.Add(i);
            area += Cross(Vector2.zero, p[i], p[(i + 1) % p.Length]);
        }
        float sign = area < 0 ? -1 : 1;
        var triangles = new List<int>();
        while (left.Count > 3)
        {
            int n = left.Count, ear = -1;
            for (int i = 0; i < n && ear < 0; i++)
            {
                int a = left[(i + n - 1) % n], b = left[i], c = left[(i + 1) % n];
                if (Cross(p[a], p[b], p[c]) * sign <= 0) continue;
                ear = i;
                foreach (int j in left)
                {
                    if (p[j] == p[a] || p[j] == p[b] || p[j] == p[c]) continue;
                    if (Cross(p[a], p[b], p[j]) * sign >= 0 && Cross(p[b], p[c], p[j]) * sign >= 0 && Cross(p[c], p[a], p[j]) * sign >= 0)
                    {
                        ear = -1;
                        break;
                    }
                }
            }
            if (ear < 0) ear = 0;
            Add(left[(ear + n - 1) % n], left[ear], left[(ear + 1) % n]);
            left.RemoveAt(ear);
        }
        if (left.Count == 3) Add(left[0], left[1], left[2]);
        return triangles.ToArray();

        void Add(int a, int b, int c) { triangles.AddRange(sign > 0 ? new[] { a, c, b } : new[] { a, b, c }); }
    }
}
