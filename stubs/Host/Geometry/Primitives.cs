// Plain stand-in for RhinoCommon geometry (plane, line, polyline, bounding box, transform), written from GlassHopper's calls.
namespace Rhino.Geometry;

public struct Plane
{
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }
    public Vector3d ZAxis { get; set; }

    /// <summary>Plane through origin with the given normal; the x axis is perpendicular to it.</summary>
    public Plane(Point3d origin, Vector3d normal)
    {
        Vector3d z = normal;
        z.Unitize();
        Vector3d x = Vector3d.Perpendicular(z);
        Origin = origin; XAxis = x; YAxis = Vector3d.CrossProduct(z, x); ZAxis = z;
    }

    /// <summary>Plane with x along xDirection and y in the (xDirection, yDirection) plane.</summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
        Vector3d x = xDirection, z = Vector3d.CrossProduct(xDirection, yDirection);
        x.Unitize(); z.Unitize();
        Origin = origin; XAxis = x; YAxis = Vector3d.CrossProduct(z, x); ZAxis = z;
    }

    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }

    /// <summary>
    /// Only the origin and a unit z axis are checked here, whereas RhinoCommon's Plane.IsValid also
    /// requires the x, y and z axes to form an orthonormal frame.
    /// </summary>
    public bool IsValid => Origin.IsValid && ZAxis.IsValid && Math.Abs(ZAxis.Length - 1) < 1e-9;

    public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
    public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;
    public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;
    public Point3d ClosestPoint(Point3d point) => point - ZAxis * DistanceTo(point);

    /// <summary>Coordinates of point in this plane's frame (x, y, height).</summary>
    public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
    {
        Vector3d d = ptSample - Origin;
        ptPlane = new Point3d(d * XAxis, d * YAxis, d * ZAxis);
        return IsValid;
    }
}

public struct Line
{
    public Point3d From { get; set; }
    public Point3d To { get; set; }

    public Line(Point3d from, Point3d to) { From = from; To = to; }

    public double Length => From.DistanceTo(To);
    public Vector3d Direction => To - From;
    public Point3d PointAt(double t) => From + Direction * t;

    public double ClosestParameter(Point3d testPoint)
    {
        Vector3d d = Direction;
        double dd = d * d;
        return dd > 0 ? (testPoint - From) * d / dd : 0;
    }

    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
        double t = ClosestParameter(testPoint);
        return PointAt(limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t);
    }
}

/// <summary>Ordered list of points joined by straight segments.</summary>
public class Polyline : List<Point3d>
{
    public Polyline() { }
    public Polyline(IEnumerable<Point3d> points) : base(points) { }

    public int SegmentCount => Math.Max(0, Count - 1);
    public Line SegmentAt(int index) => new(this[index], this[index + 1]);

    public Point3d ClosestPoint(Point3d testPoint)
    {
        if (Count == 1) return this[0];
        Point3d best = Point3d.Unset;
        double bd = double.MaxValue;
        for (int i = 0; i < SegmentCount; i++)
        {
            Point3d p = SegmentAt(i).ClosestPoint(testPoint, true);
            double d = p.DistanceTo(testPoint);
            if (d < bd) { bd = d; best = p; }
        }
        return best;
    }
}

public struct BoundingBox
{
    public Point3d Min { get; set; }
    public Point3d Max { get; set; }

    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

    public BoundingBox(IEnumerable<Point3d> points) : this(Empty.Min, Empty.Max)
    {
        foreach (var p in points) Union(p);
    }

    public static BoundingBox Empty => new(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    public Point3d Center => (Min + Max) * 0.5;
    public Vector3d Diagonal => Max - Min;

    public void Union(Point3d point)
    {
        if (!IsValid) { Min = Max = point; return; }
        Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
        Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
    }

    public bool Contains(Point3d point) =>
        IsValid && point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;

    /// <summary>The 8 corners: the 4 at Min.Z counter-clockwise from Min, then the 4 above them.</summary>
    public Point3d[] GetCorners()
    {
        Point3d a = Min, b = Max;
        return new[]
        {
            a, new(b.X, a.Y, a.Z), new(b.X, b.Y, a.Z), new(a.X, b.Y, a.Z),
            new(a.X, a.Y, b.Z), new(b.X, a.Y, b.Z), b, new(a.X, b.Y, b.Z)
        };
    }
}

/// <summary>4x4 affine transformation (row-major, applied to column vectors); immutable.</summary>
public struct Transform
{
    private readonly double[] m;

    private Transform(double[] values) { m = values; }

    public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];

    public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);
    public static Transform Translation(double dx, double dy, double dz) => new(new double[] { 1, 0, 0, dx, 0, 1, 0, dy, 0, 0, 1, dz, 0, 0, 0, 1 });

    internal Point3d Apply(Point3d p)
    {
        double w = this[3, 0] * p.X + this[3, 1] * p.Y + this[3, 2] * p.Z + this[3, 3];
        if (w == 0) w = 1;
        return new Point3d(Row(0, p) + this[0, 3], Row(1, p) + this[1, 3], Row(2, p) + this[2, 3]) / w;
    }

    internal Vector3d Apply(Vector3d v) => new(Row(0, new Point3d(v)), Row(1, new Point3d(v)), Row(2, new Point3d(v)));

    private double Row(int i, Point3d p) => this[i, 0] * p.X + this[i, 1] * p.Y + this[i, 2] * p.Z;
}
