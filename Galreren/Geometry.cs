/*
 * Supplies the model's geometry value types. Points and vectors support the cross product and unit
 * scaling. A coordinate system scales its three axes to unit length when built and can be tested
 * against the global axes within a tolerance. A polygon of points can subdivide long sides, and a
 * shape is a fill polygon plus holes that can be deep-copied. Point3d converts implicitly to
 * Vector3d, so a point can enter vector operations directly.
 */
using System.Collections;
using Newtonsoft.Json;

namespace Galreren.Geometry;

public struct Point3d
{
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    /// <summary>
    /// The conversion lets a point be passed wherever a vector is expected, for example as an
    /// operand of the cross product.
    /// </summary>
    public static implicit operator Vector3d(Point3d p) => new(p.X, p.Y, p.Z);

    /// <summary>
    /// Uses the invariant culture and at most three decimals, so (1.23456, 0, -2) prints as
    /// "(1.235, 0, -2)".
    /// </summary>
    public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
}

public struct Vector3d
{
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    /// <summary>Cross product.</summary>
    public static Vector3d operator ^(Vector3d a, Vector3d b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>Scales the vector to unit length; false (and unchanged) if it has no length.</summary>
    public bool Unitize()
    {
        var length = Math.Sqrt(X * X + Y * Y + Z * Z);
        // A NaN component makes the length NaN, and NaN == 0 is false, so NaN needs its own test
        // to leave the vector unchanged.
        if (length == 0 || double.IsNaN(length)) return false;
        X /= length; Y /= length; Z /= length;
        return true;
    }
}

/// <summary>Origin and unit axes V1, V2, V3 (local x, y, z).</summary>
public class CoordinateSystem
{
    /// <summary>
    /// The constructor for deserialization sets nothing itself, so a JSON object without axes keeps
    /// the global axes from the property initializers.
    /// </summary>
    [JsonConstructor]
    CoordinateSystem() { }

    public CoordinateSystem(Point3d origin, Vector3d v1, Vector3d v2, Vector3d v3, string name = "", double tolerance = 1e-4)
    {
        // The vectors are struct copies, so Unitize scales these local copies before they are
        // stored. A zero vector stays zero because Unitize leaves it as it is.
        v1.Unitize(); v2.Unitize(); v3.Unitize();
        (Origin, V1, V2, V3, Name, Tolerance) = (origin, v1, v2, v3, name, tolerance);
    }

    /// <summary>Right-handed system with V3 = V1 ^ V2.</summary>
    public CoordinateSystem(Point3d origin, Vector3d v1, Vector3d v2, string name, double tolerance)
        : this(origin, v1, v2, v1 ^ v2, name, tolerance) { }

    public Point3d Origin { get; set; }
    public Vector3d V1 { get; set; } = new(1, 0, 0);
    public Vector3d V2 { get; set; } = new(0, 1, 0);
    public Vector3d V3 { get; set; } = new(0, 0, 1);
    public string Name { get; set; } = "";

    /// <summary>Tolerance on the axis components when comparing with the global axes.</summary>
    public double Tolerance { get; set; } = 1e-4;

    /// <summary>True for null or when the axes are the global ones (the origin does not matter).</summary>
    public static bool IsCoordinateSystemGlobal(CoordinateSystem cs) =>
        cs is null || Near(cs.V1, new(1, 0, 0), cs.Tolerance) && Near(cs.V2, new(0, 1, 0), cs.Tolerance) && Near(cs.V3, new(0, 0, 1), cs.Tolerance);

    /// <summary>
    /// Tests each component separately, a box test rather than a distance test: (1, 0.0001, 0) is
    /// near (1, 0, 0) at tolerance 1e-4.
    /// </summary>
    static bool Near(Vector3d a, Vector3d b, double tol) =>
        Math.Abs(a.X - b.X) <= tol && Math.Abs(a.Y - b.Y) <= tol && Math.Abs(a.Z - b.Z) <= tol;
}

[JsonObject]
public class Polygon3d : IEnumerable<Point3d>
{
    [JsonConstructor]
    Polygon3d() { }

    /// <summary>
    /// Copies the list so that later changes to the caller's list do not reach the polygon.
    /// </summary>
    public Polygon3d(List<Point3d> points) => Points = new List<Point3d>(points);

    /// <summary>Sides longer than maxSideLength are split into equal parts (double.MaxValue keeps them).</summary>
    public Polygon3d(List<Point3d> points, double maxSideLength)
    {
        // Points already holds the empty list from its initializer. Each point is added, followed
        // by the points that split the side running to the next one. The last point has no
        // following side, so no closing side back to the first point is subdivided.
        for (var i = 0; i < points.Count; i++)
        {
            Points.Add(points[i]);
            if (i == points.Count - 1) break;
            var (a, b) = (points[i], points[i + 1]);
            var length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y) + (b.Z - a.Z) * (b.Z - a.Z));
            // With a side of length 10 and maxSideLength 4, parts = ceil(2.5) = 3, so k = 1 and 2
            // add points at 1/3 and 2/3. A non-positive maximum gives 1 part, and double.MaxValue
            // gives at most 1, so neither adds any points.
            var parts = maxSideLength > 0 ? Math.Ceiling(length / maxSideLength) : 1;
            for (var k = 1; k < parts; k++)
                Points.Add(new(a.X + (b.X - a.X) * k / parts, a.Y + (b.Y - a.Y) * k / parts, a.Z + (b.Z - a.Z) * k / parts));
        }
    }

    public List<Point3d> Points { get; set; } = new();

    public Point3d this[int index] => Points[index];

    public IEnumerator<Point3d> GetEnumerator() => Points.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A filled polygon with optional holes.</summary>
public class Shape
{
    public Shape() { }

    public Shape(Polygon3d fill, List<Polygon3d> holes = null, string name = null)
    {
        Fill = fill;
        // A null holes list becomes an empty list, so Holes can be enumerated without a null
        // check.
        Holes = holes ?? new();
        Name = name;
    }

    /// <summary>Deep copy.</summary>
    public Shape(Shape shape)
        : this(shape.Fill is null ? null : new Polygon3d(shape.Fill.Points), shape.Holes?.Select(h => new Polygon3d(h.Points)).ToList(), shape.Name) { }

    public Polygon3d Fill { get; set; }
    public List<Polygon3d> Holes { get; set; } = new();
    public string Name { get; set; }
}
