// Plain stand-in for RhinoCommon geometry (points, vectors, intervals), written from GlassHopper's calls.
namespace Rhino.Geometry;

public struct Point3d : IEquatable<Point3d>
{
    internal const double UnsetValue = -1.23432101234321e+308;

    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Point3d point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }
    public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }

    public static Point3d Unset => new(UnsetValue, UnsetValue, UnsetValue);
    public bool IsValid => Ok(X) && Ok(Y) && Ok(Z);
    internal static bool Ok(double d) => d != UnsetValue && !double.IsNaN(d) && !double.IsInfinity(d);

    public double DistanceTo(Point3d other) => (this - other).Length;
    public void Transform(Transform xform) => this = xform.Apply(this);

    public static Point3d operator +(Point3d a, Point3d b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Point3d operator -(Point3d p, Vector3d v) => new(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator *(Point3d p, double t) => new(p.X * t, p.Y * t, p.Z * t);
    public static Point3d operator /(Point3d p, double t) => new(p.X / t, p.Y / t, p.Z / t);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static implicit operator Point3d(Point3f p) => new(p);

    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => (X, Y, Z).GetHashCode();
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}

public struct Point3f : IEquatable<Point3f>
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }

    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }

    public bool Equals(Point3f other) => X == other.X && Y == other.Y && Z == other.Z;
    public override bool Equals(object obj) => obj is Point3f p && Equals(p);
    public override int GetHashCode() => (X, Y, Z).GetHashCode();
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}

public struct Vector3d : IEquatable<Vector3d>
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
    public Vector3d(Vector3f vector) : this(vector.X, vector.Y, vector.Z) { }
    public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }

    public static Vector3d Zero => default;
    public static Vector3d XAxis => new(1, 0, 0);
    public static Vector3d YAxis => new(0, 1, 0);
    public static Vector3d ZAxis => new(0, 0, 1);
    public static Vector3d Unset => new(Point3d.UnsetValue, Point3d.UnsetValue, Point3d.UnsetValue);

    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public bool IsValid => Point3d.Ok(X) && Point3d.Ok(Y) && Point3d.Ok(Z);

    /// <summary>Scales to length 1; false (and unchanged) for a zero or invalid vector.</summary>
    public bool Unitize()
    {
        double l = Length;
        if (!IsValid || l <= 0) return false;
        this /= l;
        return true;
    }

    public void Transform(Transform xform) => this = xform.Apply(this);

    public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>A unit vector perpendicular to v, taken from the world axis least aligned with v.</summary>
    internal static Vector3d Perpendicular(Vector3d v)
    {
        // RhinoCommon offers this as the instance method PerpendicularTo, which changes the vector
        // it is called on and returns a bool. This stub helper instead returns a new vector. It
        // removes from the world axis least aligned with v that axis's projection on v. Ties
        // favour X, then Y. For v = (0,0,2), X is chosen, and (1,0,0) − v·(0/4) stays (1,0,0).
        double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
        Vector3d e = ax <= ay && ax <= az ? XAxis : ay <= az ? YAxis : ZAxis;
        Vector3d p = e - v * (e * v / (v * v));
        p.Unitize();
        return p;
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d v) => new(-v.X, -v.Y, -v.Z);
    public static Vector3d operator *(Vector3d v, double t) => new(v.X * t, v.Y * t, v.Z * t);
    public static Vector3d operator *(double t, Vector3d v) => v * t;
    public static Vector3d operator /(Vector3d v, double t) => new(v.X / t, v.Y / t, v.Z / t);
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public static implicit operator Vector3d(Vector3f v) => new(v);

    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => (X, Y, Z).GetHashCode();
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}

public struct Vector3f
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }

    public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
}

public struct Interval
{
    public double T0 { get; set; }
    public double T1 { get; set; }

    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

    public double Length => T1 - T0;
    public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    public double NormalizedParameterAt(double parameter) => T1 == T0 ? 0 : (parameter - T0) / (T1 - T0);

    public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
}
