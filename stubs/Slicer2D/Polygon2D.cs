// Stand-in for the Slicer2D asset: its geometry types (Vector2f, Pair2f, Polygon2D), the result of a slice
// (Slice2D) and the layer argument (Slice2DLayer), in the global namespace like the asset.
using System.Collections.Generic;
using UnityEngine;

public struct Vector2f
{
    public float x, y;

    public Vector2f(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public Vector2f(Vector3 v) : this(v.x, v.y) { }

    public static Vector2f operator +(Vector2f a, Vector2f b) { return new Vector2f(a.x + b.x, a.y + b.y); }
    public static Vector2f operator /(Vector2f a, float d) { return new Vector2f(a.x / d, a.y / d); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

public struct Pair2f
{
    public Vector2f A, B;

    public Pair2f(Vector2f a, Vector2f b)
    {
        A = a;
        B = b;
    }
}

public class Polygon2D
{
    public enum ColliderType { Polygon }

    public List<Vector2f> pointsList = new List<Vector2f>();

    // the PolygonCollider2D's outline in the object's local space (offset applied); empty without one
    public static Polygon2D CreateFromCollider(GameObject gameObject, ColliderType colliderType = ColliderType.Polygon)
    {
        var polygon = new Polygon2D();
        var collider = gameObject.GetComponent<PolygonCollider2D>();
        if (collider != null)
        {
            foreach (var p in collider.points)
            {
                polygon.pointsList.Add(new Vector2f(p.x + collider.offset.x, p.y + collider.offset.y));
            }
        }
        return polygon;
    }

    public Polygon2D ToWorldSpace(Transform transform)
    {
        var polygon = new Polygon2D();
        foreach (var p in pointsList)
        {
            polygon.pointsList.Add(new Vector2f(transform.TransformPoint(new Vector3(p.x, p.y, 0))));
        }
        return polygon;
    }

    // even-odd rule
    public bool PointInPoly(Vector2f point)
    {
        bool inside = false;
        for (int i = 0, j = pointsList.Count - 1; i < pointsList.Count; j = i++)
        {
            Vector2f a = pointsList[i], b = pointsList[j];
            if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
            {
                inside = !inside;
            }
        }
        return inside;
    }
}

// one sliced object: its pieces in world space and the copies made for them, in the same order
public class Slice2D
{
    public List<Polygon2D> polygons = new List<Polygon2D>();
    public List<GameObject> gameObjects = new List<GameObject>();
}

// the asset's slicing-layer filter; the game always passes null (every layer)
public class Slice2DLayer { }
