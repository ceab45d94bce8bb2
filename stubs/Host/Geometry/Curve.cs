// Plain stand-in for RhinoCommon geometry (curves made of straight segments), written from GlassHopper's calls.
namespace Rhino.Geometry;

/// <summary>A curve made of straight segments: its vertices carry increasing parameters over the domain.</summary>
public abstract class Curve : GeometryBase
{
    internal abstract void Vertices(List<Point3d> points, List<double> parameters);
    public abstract Interval Domain { get; set; }
    /// <summary>Reverses the direction; the domain [a, b] becomes [-b, -a].</summary>
    public abstract bool Reverse();

    internal (List<Point3d> P, List<double> T) Poly()
    {
        var p = new List<Point3d>();
        var t = new List<double>();
        Vertices(p, t);
        return (p, t);
    }

    internal override IEnumerable<Point3d> BoxPoints => Poly().P;
    /// <summary>
    /// This stub counts any curve with two or more vertices as valid, including a line curve whose
    /// two ends coincide, whereas Rhino reports a zero-length line curve as invalid.
    /// </summary>
    public override bool IsValid => Poly().P.Count >= 2;
    public Curve DuplicateCurve() => (Curve)Duplicate();

    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);

    public bool IsClosed
    {
        get
        {
            var p = Poly().P;
            return p.Count > 2 && p[0].DistanceTo(p[p.Count - 1]) <= 1e-10;
        }
    }

    /// <summary>Segment k holding parameter t (from above at vertices, the last one at the end).</summary>
    private static int Segment(List<double> ts, double t)
    {
        int k = 0;
        while (k + 2 < ts.Count && ts[k + 1] <= t) k++;
        return k;
    }

    public Point3d PointAt(double t)
    {
        var (p, ts) = Poly();
        if (p.Count < 2) return p.Count == 1 ? p[0] : Point3d.Unset;
        int k = Segment(ts, t);
        double d = ts[k + 1] - ts[k];
        return d == 0 ? p[k] : p[k] + (p[k + 1] - p[k]) * ((t - ts[k]) / d);
    }

    /// <summary>[point, first derivative, zero higher derivatives].</summary>
    public Vector3d[] DerivativeAt(double t, int derivativeCount)
    {
        var (p, ts) = Poly();
        var r = new Vector3d[Math.Max(0, derivativeCount) + 1];
        r[0] = new Vector3d(PointAt(t));
        if (derivativeCount > 0 && p.Count >= 2)
        {
            int k = Segment(ts, t);
            if (ts[k + 1] > ts[k]) r[1] = (p[k + 1] - p[k]) / (ts[k + 1] - ts[k]);
        }
        return r;
    }

    public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0);

    /// <summary>False when the curve is farther than maximumDistance (no limit when it is 0 or less).</summary>
    public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
        var (p, ts) = Poly();
        t = ts.Count > 0 ? ts[0] : 0;
        double bd = p.Count == 1 ? p[0].DistanceTo(testPoint) : double.MaxValue;
        for (int k = 0; k + 1 < p.Count; k++)
        {
            var line = new Line(p[k], p[k + 1]);
            double s = Math.Max(0, Math.Min(1, line.ClosestParameter(testPoint)));
            double d = line.PointAt(s).DistanceTo(testPoint);
            if (d < bd) { bd = d; t = ts[k] + s * (ts[k + 1] - ts[k]); }
        }
        return p.Count > 0 && (maximumDistance <= 0 || bd <= maximumDistance);
    }

    public double GetLength()
    {
        var p = Poly().P;
        return Enumerable.Range(0, Math.Max(0, p.Count - 1)).Sum(k => p[k].DistanceTo(p[k + 1]));
    }

    /// <summary>Parameter at the given arc length from the start.</summary>
    public bool LengthParameter(double segmentLength, out double t)
    {
        var (p, ts) = Poly();
        t = ts.Count > 0 ? ts[0] : 0;
        double acc = 0;
        for (int k = 0; k + 1 < p.Count; k++)
        {
            double l = p[k].DistanceTo(p[k + 1]);
            if (acc + l >= segmentLength || k + 2 == p.Count)
            {
                double f = l > 0 ? Math.Max(0, Math.Min(1, (segmentLength - acc) / l)) : 0;
                t = ts[k] + f * (ts[k + 1] - ts[k]);
                return true;
            }
            acc += l;
        }
        return false;
    }

    public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);

    public Point3d PointAtNormalizedLength(double length) =>
        NormalizedLengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;

    /// <summary>Parameters of segmentCount equal arc lengths (a closed curve repeats no end); null when segmentCount is below 1.</summary>
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
        if (segmentCount < 1) return null;
        double length = GetLength();
        int last = includeEnds && !IsClosed ? segmentCount : segmentCount - 1;
        var r = new List<double>();
        for (int i = includeEnds ? 0 : 1; i <= last; i++)
        {
            LengthParameter(length * i / segmentCount, out double t);
            r.Add(t);
        }
        return r.ToArray();
    }

    /// <summary>Succeeds for every curve here, all being made of straight segments.</summary>
    public bool TryGetPolyline(out Polyline polyline)
    {
        var p = Poly().P;
        polyline = new Polyline(p.Where((q, i) => i == 0 || q != p[i - 1]));
        return polyline.Count >= 2;
    }

    public bool IsLinear() => IsLinear(1e-10);

    public bool IsLinear(double tolerance)
    {
        var p = Poly().P;
        if (p.Count < 2) return false;
        var chord = new Line(p[0], p[p.Count - 1]);
        return chord.Length > tolerance && p.All(q => chord.ClosestPoint(q, true).DistanceTo(q) <= tolerance);
    }

    /// <summary>One line curve per straight segment, keeping its sub-domain.</summary>
    public Curve[] DuplicateSegments()
    {
        var (p, ts) = Poly();
        return Enumerable.Range(0, Math.Max(0, p.Count - 1)).Where(k => p[k] != p[k + 1])
            .Select(k => (Curve)new LineCurve(p[k], p[k + 1]) { Domain = new Interval(ts[k], ts[k + 1]) }).ToArray();
    }

    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0);

    /// <summary>Chains curves end to end (reversing some if needed); each chain of several becomes a PolyCurve.</summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
    {
        double tol = joinTolerance > 0 ? joinTolerance : 1e-6;
        var pool = inputCurves.Where(c => c != null && c.IsValid).Select(c => c.DuplicateCurve()).ToList();
        var result = new List<Curve>();
        while (pool.Count > 0)
        {
            var chain = new List<Curve> { pool[0] };
            pool.RemoveAt(0);
            bool Closed() => chain[0].IsClosed || chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol;
            for (int i = 0; i < pool.Count && !Closed(); i++)
            {
                Curve c = pool[i];
                Point3d s = chain[0].PointAtStart, e = chain[chain.Count - 1].PointAtEnd;
                if (c.PointAtStart.DistanceTo(e) <= tol) chain.Add(c);
                else if (c.PointAtEnd.DistanceTo(e) <= tol) { c.Reverse(); chain.Add(c); }
                else if (c.PointAtEnd.DistanceTo(s) <= tol) chain.Insert(0, c);
                else if (c.PointAtStart.DistanceTo(s) <= tol) { c.Reverse(); chain.Insert(0, c); }
                else continue;
                pool.RemoveAt(i);
                i = -1;
            }
            if (chain.Count == 1) { result.Add(chain[0]); continue; }
            var joined = new PolyCurve();
            chain.ForEach(c => joined.Append(c));
            result.Add(joined);
        }
        return result.ToArray();
    }
}

public class LineCurve : Curve
{
    private Interval domain;

    public LineCurve() { domain = new Interval(0, 1); }
    public LineCurve(Line line) { Line = line; domain = new Interval(0, line.Length); }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

    public Line Line { get; set; }
    public override Interval Domain { get => domain; set => domain = value; }

    internal override void Vertices(List<Point3d> points, List<double> parameters)
    {
        points.Add(Line.From); points.Add(Line.To);
        parameters.Add(domain.T0); parameters.Add(domain.T1);
    }

    public override bool Reverse()
    {
        Line = new Line(Line.To, Line.From);
        domain = new Interval(-domain.T1, -domain.T0);
        return true;
    }

    internal override void Map(Func<Point3d, Point3d> f) => Line = new Line(f(Line.From), f(Line.To));
    public override GeometryBase Duplicate() => new LineCurve(Line) { Domain = domain };
}

/// <summary>Polyline curve; vertex i has parameter i unless the domain is changed.</summary>
public class PolylineCurve : Curve
{
    private readonly List<Point3d> points = new();
    private List<double> ts = new();

    public PolylineCurve(IEnumerable<Point3d> points)
    {
        this.points.AddRange(points);
        ts = Enumerable.Range(0, this.points.Count).Select(i => (double)i).ToList();
    }

    public override Interval Domain
    {
        get => ts.Count == 0 ? default : new Interval(ts[0], ts[ts.Count - 1]);
        set
        {
            var d = Domain;
            if (d.Length != 0) ts = ts.Select(t => value.ParameterAt(d.NormalizedParameterAt(t))).ToList();
        }
    }

    internal override void Vertices(List<Point3d> points, List<double> parameters)
    {
        points.AddRange(this.points);
        parameters.AddRange(ts);
    }

    public override bool Reverse()
    {
        points.Reverse();
        ts = ts.Select(t => -t).Reverse().ToList();
        return true;
    }

    internal override void Map(Func<Point3d, Point3d> f)
    {
        for (int i = 0; i < points.Count; i++) points[i] = f(points[i]);
    }

    public override GeometryBase Duplicate()
    {
        var r = new PolylineCurve(points);
        r.ts = new List<double>(ts);
        return r;
    }
}

/// <summary>Segments joined end to end; each segment keeps its length of domain, following the previous one.</summary>
public class PolyCurve : Curve
{
    private readonly List<Curve> segments = new();

    /// <summary>Appends a copy (the segments of a PolyCurve one by one).</summary>
    public bool Append(Curve curve)
    {
        if (curve == null) return false;
        if (curve is PolyCurve pc) return pc.segments.All(Append);
        var c = curve.DuplicateCurve();
        if (segments.Count > 0)
        {
            double t0 = segments[segments.Count - 1].Domain.T1;
            c.Domain = new Interval(t0, t0 + c.Domain.Length);
        }
        segments.Add(c);
        return true;
    }

    public override Interval Domain
    {
        get => segments.Count == 0 ? default : new Interval(segments[0].Domain.T0, segments[segments.Count - 1].Domain.T1);
        set
        {
            var d = Domain;
            if (d.Length == 0) return;
            foreach (var s in segments)
                s.Domain = new Interval(value.ParameterAt(d.NormalizedParameterAt(s.Domain.T0)), value.ParameterAt(d.NormalizedParameterAt(s.Domain.T1)));
        }
    }

    internal override void Vertices(List<Point3d> points, List<double> parameters)
    {
        foreach (var s in segments)
        {
            int n = points.Count;
            s.Vertices(points, parameters);
            if (n > 0) { points.RemoveAt(n); parameters.RemoveAt(n); }
        }
    }

    public override bool Reverse()
    {
        segments.Reverse();
        segments.ForEach(s => s.Reverse());
        return true;
    }

    internal override void Map(Func<Point3d, Point3d> f) => segments.ForEach(s => s.Map(f));

    public override GeometryBase Duplicate()
    {
        var r = new PolyCurve();
        r.segments.AddRange(segments.Select(s => s.DuplicateCurve()));
        return r;
    }
}
