// Plain stand-in for RhinoCommon geometry (breps of planar polygon faces with inner loops), written from GlassHopper's calls.
namespace Rhino.Geometry;

public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }

public enum LoftType { Normal = 0, Loose = 1, Tight = 2, Straight = 3, Uniform = 5 }

public class BrepLoop
{
    private readonly List<Point3d> points;
    internal BrepLoop(BrepLoopType type, List<Point3d> loop) { LoopType = type; points = loop; }

    public BrepLoopType LoopType { get; }
}

/// <summary>
/// Faces are planar polygons: an outer loop (counter-clockwise about the face normal) and inner loops (holes).
/// A face's region is inside the outer loop and outside every inner loop; an inner loop may cross the outer one.
/// </summary>
public class Brep : GeometryBase
{
    internal readonly List<Face> F = new();

    public Brep() { }
    internal Brep(IEnumerable<Face> faces) { F.AddRange(faces.Where(f => f != null)); }

    public override bool IsValid => F.Count > 0;
    public Brep DuplicateBrep() => new(F.Select(f => f.Copy()));
    public override GeometryBase Duplicate() => DuplicateBrep();
    internal override IEnumerable<Point3d> BoxPoints => F.SelectMany(f => f.Loops).SelectMany(l => l);
    internal override void Map(Func<Point3d, Point3d> f) => F.ForEach(face => face.Map(f));

    /// <summary>Per face: the outer loop, then its inner loops.</summary>
    public IReadOnlyList<BrepLoop> Loops =>
        F.SelectMany(f => f.Inner.Select(l => new BrepLoop(BrepLoopType.Inner, l)).Prepend(new BrepLoop(BrepLoopType.Outer, f.Outer))).ToList();

    /// <summary>One line per loop segment.</summary>
    public IReadOnlyList<Curve> Curves3D =>
        F.SelectMany(f => f.Loops).SelectMany(l => l.Select((p, i) => (Curve)new LineCurve(p, l[(i + 1) % l.Count]))).ToList();

    public double GetArea() => F.Sum(f => f.Area);

    public Point3d ClosestPoint(Point3d testPoint) =>
        ClosestPoint(testPoint, out Point3d cp, out _, out _, out _, 0, out _) ? cp : Point3d.Unset;

    /// <summary>s, t are the coordinates in the face plane; false when farther than maximumDistance (no limit when 0 or less).</summary>
    public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
    {
        closestPoint = Point3d.Unset; ci = ComponentIndex.Unset; s = t = 0; normal = Vector3d.Unset;
        double bd = double.MaxValue;
        for (int i = 0; i < F.Count; i++)
        {
            var box = F[i].Box;
            var inBox = new Point3d(Clamp(testPoint.X, box.Min.X, box.Max.X), Clamp(testPoint.Y, box.Min.Y, box.Max.Y), Clamp(testPoint.Z, box.Min.Z, box.Max.Z));
            if (inBox.DistanceTo(testPoint) >= bd) continue;
            Point3d q = F[i].Closest(testPoint, out Point3d uv);
            double d = q.DistanceTo(testPoint);
            if (d >= bd) continue;
            bd = d; closestPoint = q; s = uv.X; t = uv.Y; normal = F[i].Plane.ZAxis;
            ci = new ComponentIndex(ComponentIndexType.BrepFace, i);
        }
        if (bd == double.MaxValue || maximumDistance > 0 && bd > maximumDistance)
        {
            closestPoint = Point3d.Unset; normal = Vector3d.Unset;
            return false;
        }
        return true;
    }

    private static double Clamp(double v, double min, double max) => Math.Max(min, Math.Min(max, v));

    public Brep[] Split(Brep cutter, double intersectionTolerance) => Split(new[] { cutter }, intersectionTolerance);
    public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) => SplitBy(cutters, intersectionTolerance);
    public Brep[] Split(IEnumerable<GeometryBase> cutters, Vector3d normal, bool planView, double intersectionTolerance) => SplitBy(cutters, intersectionTolerance);

    /// <summary>
    /// Splits every face by the closed sections the cutters make in its plane, one brep per resulting face.
    /// Cutters whose section is open (sheets) or that are not breps do not split; they are ignored and then the
    /// faces come back unchanged. With only closed cutters and no split the result is empty, as in Rhino.
    /// </summary>
    private Brep[] SplitBy(IEnumerable<GeometryBase> cutters, double tolerance)
    {
        var pieces = F.Select(f => f.Copy()).ToList();
        bool split = false, ignored = false;
        foreach (var g in cutters)
        {
            if (g is not Brep cutter) { ignored = true; continue; }
            var next = new List<Face>();
            foreach (var face in pieces)
            {
                var cur = new List<Face> { face };
                foreach (var (loop, closed) in cutter.Section(face.Plane, tolerance))
                {
                    if (!closed) { ignored = true; continue; }
                    cur = cur.SelectMany(c => c.SplitBy(loop, ref split)).ToList();
                }
                next.AddRange(cur);
            }
            pieces = next;
        }
        return split || ignored ? pieces.Select(f => new Brep(new[] { f })).ToArray() : Array.Empty<Brep>();
    }

    /// <summary>Section of the faces with a plane: polylines chained from the face cuts, closed ones without repeated end.</summary>
    internal List<(List<Point3d> Points, bool Closed)> Section(Plane plane, double tolerance)
    {
        double tol = Math.Max(tolerance, 1e-9);
        var segs = new List<(Point3d A, Point3d B)>();
        foreach (var f in F)
        {
            Vector3d dir = Vector3d.CrossProduct(plane.ZAxis, f.Plane.ZAxis);
            if (!dir.Unitize()) continue;
            var hits = new List<Point3d>();
            foreach (var l in f.Loops)
                for (int i = 0; i < l.Count; i++)
                {
                    Point3d p = l[i], q = l[(i + 1) % l.Count];
                    if (q.X < p.X || q.X == p.X && (q.Y < p.Y || q.Y == p.Y && q.Z < p.Z)) (p, q) = (q, p); // same cut for both faces of an edge
                    double dp = plane.DistanceTo(p), dq = plane.DistanceTo(q);
                    if (dp >= 0 != dq >= 0) hits.Add(p + (q - p) * (dp / (dp - dq)));
                }
            hits.Sort((a, b) => ((a - plane.Origin) * dir).CompareTo((b - plane.Origin) * dir));
            for (int i = 0; i + 1 < hits.Count; i += 2)
                if (hits[i].DistanceTo(hits[i + 1]) > tol) segs.Add((hits[i], hits[i + 1]));
        }
        var result = new List<(List<Point3d>, bool)>();
        while (segs.Count > 0)
        {
            var chain = new List<Point3d> { segs[0].A, segs[0].B };
            segs.RemoveAt(0);
            for (int i = 0; i < segs.Count && !(chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol); i++)
            {
                var (a, b) = segs[i];
                if (a.DistanceTo(chain[chain.Count - 1]) <= tol) chain.Add(b);
                else if (b.DistanceTo(chain[chain.Count - 1]) <= tol) chain.Add(a);
                else if (b.DistanceTo(chain[0]) <= tol) chain.Insert(0, a);
                else if (a.DistanceTo(chain[0]) <= tol) chain.Insert(0, b);
                else continue;
                segs.RemoveAt(i);
                i = -1;
            }
            bool closed = chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol;
            if (closed) chain.RemoveAt(chain.Count - 1);
            result.Add((chain, closed));
        }
        return result;
    }

    /// <summary>
    /// Plain stand-in of Rhino's quad remesher: a structured grid of quads (transfinite patch over the outer loop of the
    /// largest face, split at its four sharpest corners) at about the target edge length. Its boundary vertices lie on
    /// that outer loop. Quads whose centre falls outside every face region (holes) are dropped and the vertices left
    /// in a hole are moved onto the nearest face boundary. Internal split edges are not followed.
    /// </summary>
    internal Mesh QuadGrid(QuadRemeshParameters p)
    {
        if (F.Count == 0) return null;
        var face = F.OrderByDescending(f => Newell(f.Outer).Length).First();
        var loop = new List<Point3d>(face.Outer);
        while (loop.Count < 4)
        {
            int k = Enumerable.Range(0, loop.Count).OrderByDescending(i => loop[i].DistanceTo(loop[(i + 1) % loop.Count])).First();
            loop.Insert(k + 1, (loop[k] + loop[(k + 1) % loop.Count]) * 0.5);
        }
        int n = loop.Count;
        Vector3d z = face.Plane.ZAxis;
        double Turn(int i)
        {
            Vector3d u = loop[i] - loop[(i + n - 1) % n], v = loop[(i + 1) % n] - loop[i];
            return Math.Atan2(Vector3d.CrossProduct(u, v) * z, u * v);
        }
        var corner = Enumerable.Range(0, n).OrderByDescending(Turn).Take(4).OrderBy(i => i).ToArray();
        var sides = Enumerable.Range(0, 4).Select(k =>
        {
            var side = new List<Point3d>();
            for (int i = corner[k]; ; i = (i + 1) % n)
            {
                side.Add(loop[i]);
                if (side.Count > 1 && i == corner[(k + 1) % 4]) break;
            }
            return new PolylineCurve(side);
        }).ToArray();

        double h = p.TargetEdgeLength > 0 ? p.TargetEdgeLength : Math.Sqrt(GetArea() / Math.Max(1, p.TargetQuadCount));
        int nu = Math.Max(1, (int)Math.Round(Math.Max(sides[0].GetLength(), sides[2].GetLength()) / h));
        int nv = Math.Max(1, (int)Math.Round(Math.Max(sides[1].GetLength(), sides[3].GetLength()) / h));
        var c = corner.Select(i => new Vector3d(loop[i])).ToArray();
        Vector3d[] Edge(int k, int count, bool back) =>
            Enumerable.Range(0, count + 1).Select(i => new Vector3d(sides[k].PointAtNormalizedLength(back ? 1 - (double)i / count : (double)i / count))).ToArray();
        Vector3d[] B = Edge(0, nu, false), R = Edge(1, nv, false), T = Edge(2, nu, true), L = Edge(3, nv, true);
        Point3d At(int i, int j)
        {
            double u = (double)i / nu, v = (double)j / nv;
            if (j == 0 || j == nv || i == 0 || i == nu) return new Point3d(j == 0 ? B[i] : j == nv ? T[i] : i == 0 ? L[j] : R[j]);
            return new Point3d(B[i] * (1 - v) + T[i] * v + L[j] * (1 - u) + R[j] * u
                - (c[0] * ((1 - u) * (1 - v)) + c[1] * (u * (1 - v)) + c[2] * (u * v) + c[3] * ((1 - u) * v)));
        }

        var grid = new Point3d[nu + 1, nv + 1];
        for (int i = 0; i <= nu; i++)
            for (int j = 0; j <= nv; j++) grid[i, j] = At(i, j);
        bool plain = F.Count == 1 && F[0].Inner.Count == 0;
        var mesh = new Mesh();
        var index = new Dictionary<(int, int), int>();
        int Vertex(int i, int j)
        {
            if (index.TryGetValue((i, j), out int k)) return k;
            Point3d q = plain || F.Any(f => f.Contains(grid[i, j])) ? grid[i, j] : ClosestPoint(grid[i, j]);
            return index[(i, j)] = mesh.Vertices.Add(q);
        }
        for (int j = 0; j < nv; j++)
            for (int i = 0; i < nu; i++)
            {
                var centre = (grid[i, j] + grid[i + 1, j] + grid[i + 1, j + 1] + grid[i, j + 1]) * 0.25;
                if (plain || F.Any(f => f.Contains(centre)))
                    mesh.Faces.AddFace(Vertex(i, j), Vertex(i + 1, j), Vertex(i + 1, j + 1), Vertex(i, j + 1));
            }
        mesh.RebuildNormals();
        return mesh;
    }

    public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
    {
        var f = Face.Make(new[] { corner1, corner2, corner3, corner4 });
        return f == null ? null : new Brep(new[] { f });
    }

    public static Brep CreateFromBox(BoundingBox box) => box.IsValid ? CreateFromBox(box.GetCorners()) : null;

    /// <summary>Corners in BoundingBox.GetCorners order; faces point outwards.</summary>
    public static Brep CreateFromBox(IEnumerable<Point3d> corners)
    {
        var c = corners.ToArray();
        if (c.Length != 8) return null;
        int[][] faces = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
        return new Brep(faces.Select(f => Face.Make(f.Select(i => c[i]))));
    }

    /// <summary>Sweeps the polyline shape along the chord of the rail (plain: straight rails only).</summary>
    public static Brep[] CreateFromSweep(Curve rail, Curve shape, bool closed, double tolerance)
    {
        Vector3d v = rail.PointAtEnd - rail.PointAtStart;
        var p = shape.Poly().P;
        return new[] { new Brep(Enumerable.Range(0, Math.Max(0, p.Count - 1)).Select(i => Face.Make(new[] { p[i], p[i + 1], p[i + 1] + v, p[i] + v }))) };
    }

    /// <summary>Ruled quads between matching vertices of consecutive curves; empty when vertex counts differ.</summary>
    public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
    {
        var ps = curves.Select(c => c.Poly().P).ToList();
        if (ps.Count < 2 || ps.Any(q => q.Count != ps[0].Count)) return Array.Empty<Brep>();
        var b = new Brep();
        for (int k = 0; k < (closed ? ps.Count : ps.Count - 1); k++)
        {
            List<Point3d> a = ps[k], c = ps[(k + 1) % ps.Count];
            for (int i = 0; i + 1 < a.Count; i++)
                if (Face.Make(new[] { a[i], a[i + 1], c[i + 1], c[i] }) is Face f) b.F.Add(f);
        }
        return new[] { b };
    }

    /// <summary>Plain join: all faces of the inputs in one brep.</summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
    {
        var r = new Brep(brepsToJoin.Where(b => b != null).SelectMany(b => b.F).Select(f => f.Copy()));
        return r.F.Count == 0 ? Array.Empty<Brep>() : new[] { r };
    }

    /// <summary>Closed polyhedron (64 x 31 facets) approximating the sphere; its axis is tilted so that no ring lies in a world plane.</summary>
    public static Brep CreateBaseballSphere(Point3d center, double radius, double tolerance)
    {
        const int nu = 64, nv = 31;
        var pl = new Plane(center, new Vector3d(0.1234, 0.2345, 1));
        var p = new Point3d[nu, nv + 1];
        for (int i = 0; i < nu; i++)
            for (int j = 0; j <= nv; j++)
            {
                double th = 2 * Math.PI * (i + 0.5) / nu + 0.0123, ph = Math.PI * j / nv;
                p[i, j] = j == 0 ? pl.PointAt(0, 0, radius) : j == nv ? pl.PointAt(0, 0, -radius)
                    : pl.PointAt(radius * Math.Sin(ph) * Math.Cos(th), radius * Math.Sin(ph) * Math.Sin(th), radius * Math.Cos(ph));
            }
        var b = new Brep();
        for (int i = 0; i < nu; i++)
            for (int j = 0; j < nv; j++)
                b.F.Add(Face.Make(new[] { p[i, j], p[i, j + 1], p[(i + 1) % nu, j + 1], p[(i + 1) % nu, j] }));
        return b;
    }

    // 2D helpers: points in a plane's frame (x, y, 0).
    internal static Point3d To2(Plane pl, Point3d p) => new((p - pl.Origin) * pl.XAxis, (p - pl.Origin) * pl.YAxis, 0);
    internal static List<Point3d> To2(Plane pl, IEnumerable<Point3d> pts) => pts.Select(p => To2(pl, p)).ToList();
    internal static List<Point3d> From2(Plane pl, IEnumerable<Point3d> pts) => pts.Select(p => pl.PointAt(p.X, p.Y)).ToList();

    internal static double Area2(List<Point3d> l) =>
        0.5 * Enumerable.Range(0, l.Count).Sum(i => l[i].X * l[(i + 1) % l.Count].Y - l[(i + 1) % l.Count].X * l[i].Y);

    internal static bool Inside(List<Point3d> l, Point3d p)
    {
        bool c = false;
        for (int i = 0, j = l.Count - 1; i < l.Count; j = i++)
            if (l[i].Y > p.Y != l[j].Y > p.Y && p.X < (l[j].X - l[i].X) * (p.Y - l[i].Y) / (l[j].Y - l[i].Y) + l[i].X) c = !c;
        return c;
    }

    /// <summary>Vector area of a loop (normal times area).</summary>
    internal static Vector3d Newell(List<Point3d> l) =>
        Enumerable.Range(1, Math.Max(0, l.Count - 2)).Aggregate(Vector3d.Zero, (s, i) => s + Vector3d.CrossProduct(l[i] - l[0], l[i + 1] - l[0]) * 0.5);

    /// <summary>Sutherland-Hodgman: the part of subject inside the convex clip polygon (2D).</summary>
    internal static List<Point3d> Clip(List<Point3d> subject, List<Point3d> clip)
    {
        double o = Math.Sign(Area2(clip));
        var r = subject;
        for (int i = 0; i < clip.Count && r.Count > 0; i++)
        {
            Point3d a = clip[i], b = clip[(i + 1) % clip.Count];
            double Side(Point3d p) => o * ((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X));
            var input = r;
            r = new List<Point3d>();
            for (int j = 0; j < input.Count; j++)
            {
                Point3d p = input[j], q = input[(j + 1) % input.Count];
                double sp = Side(p), sq = Side(q);
                if (sp >= 0) r.Add(p);
                if (sp >= 0 != sq >= 0) r.Add(p + (q - p) * (sp / (sp - sq)));
            }
        }
        return r;
    }

    internal sealed class Face
    {
        public readonly List<Point3d> Outer;
        public readonly List<List<Point3d>> Inner = new();

        private Face(List<Point3d> outer) { Outer = outer; }

        /// <summary>Face of a polygon without repeated points; null when degenerate.</summary>
        public static Face Make(IEnumerable<Point3d> outer)
        {
            var l = Clean(outer);
            return l.Count >= 3 && Newell(l).Length > 1e-12 ? new Face(l) : null;
        }

        private static List<Point3d> Clean(IEnumerable<Point3d> pts)
        {
            var l = new List<Point3d>();
            foreach (var p in pts)
                if (l.Count == 0 || p.DistanceTo(l[l.Count - 1]) > 1e-12) l.Add(p);
            while (l.Count > 1 && l[0].DistanceTo(l[l.Count - 1]) <= 1e-12) l.RemoveAt(l.Count - 1);
            return l;
        }

        public void AddInner(IEnumerable<Point3d> loop)
        {
            var l = Clean(loop);
            if (Newell(l) * Newell(Outer) > 0) l.Reverse();
            if (l.Count >= 3) Inner.Add(l);
            flat = default;
        }

        public IEnumerable<List<Point3d>> Loops => Inner.Prepend(Outer);
        public Plane Plane => new(Outer[0], Newell(Outer));

        public Face Copy()
        {
            var f = new Face(new List<Point3d>(Outer));
            Inner.ForEach(l => f.Inner.Add(new List<Point3d>(l)));
            return f;
        }

        public void Map(Func<Point3d, Point3d> f)
        {
            foreach (var l in Loops)
                for (int i = 0; i < l.Count; i++) l[i] = f(l[i]);
            flat = default;
        }

        /// <summary>Area of the outer loop less the part of each inner loop within it (the clip assumes a convex inner loop crossing the outer one).</summary>
        public double Area
        {
            get
            {
                var pl = Plane;
                var o = To2(pl, Outer);
                return Inner.Select(l => To2(pl, l)).Aggregate(Math.Abs(Area2(o)), (a, l) => a - Math.Abs(Area2(l.All(p => Inside(o, p)) ? l : Clip(o, l))));
            }
        }

        public BoundingBox Box => Flat.Box;

        /// <summary>The plane, the loops in its frame (outer first), their boxes and the 3D box, cached until the face changes.</summary>
        private (Plane Plane, List<List<Point3d>> Loops, BoundingBox[] Boxes, BoundingBox Box) Flat
        {
            get
            {
                if (flat.Loops == null)
                {
                    var pl = Plane;
                    var loops = Loops.Select(l => To2(pl, l)).ToList();
                    flat = (pl, loops, loops.Select(l => new BoundingBox(l)).ToArray(), new BoundingBox(Outer));
                }
                return flat;
            }
        }

        private (Plane Plane, List<List<Point3d>> Loops, BoundingBox[] Boxes, BoundingBox Box) flat;

        /// <summary>Whether q (plane frame) is inside loop k.</summary>
        private bool In(int k, Point3d q) => Flat.Boxes[k].Contains(q) && Inside(Flat.Loops[k], q);

        /// <summary>Whether the projection of p on the plane lies in the region.</summary>
        public bool Contains(Point3d p)
        {
            var q = To2(Flat.Plane, p);
            return In(0, q) && !Enumerable.Range(1, Inner.Count).Any(k => In(k, q));
        }

        /// <summary>Closest point of the region (its plane coordinates in uv).</summary>
        public Point3d Closest(Point3d p, out Point3d uv)
        {
            var (pl, loops, _, _) = Flat;
            var x = uv = To2(pl, p);
            if (Contains(p)) return pl.PointAt(x.X, x.Y);
            Point3d best = x;
            double bd = double.MaxValue;
            for (int pass = 0; pass < 2 && bd == double.MaxValue; pass++)
                for (int k = 0; k < loops.Count; k++)
                    for (int i = 0; i < loops[k].Count; i++)
                    {
                        Point3d e = new Line(loops[k][i], loops[k][(i + 1) % loops[k].Count]).ClosestPoint(x, true);
                        double d = e.DistanceTo(x);
                        // a boundary point lies on the outer loop outside the holes, or on a hole inside the outer loop
                        if (d >= bd || pass == 0 && !((k == 0 || In(0, e)) && !Enumerable.Range(1, Inner.Count).Any(j => j != k && In(j, e)))) continue;
                        bd = d;
                        best = e;
                    }
            uv = best;
            return pl.PointAt(best.X, best.Y);
        }

        /// <summary>Splits by a closed convex loop C: the region outside C (C becomes a hole) and the region inside it.</summary>
        public IEnumerable<Face> SplitBy(List<Point3d> loop, ref bool split)
        {
            var pl = Plane;
            var o = To2(pl, Outer);
            var inside = Clip(o, To2(pl, loop));
            double a = Math.Abs(Area2(inside)), ao = Math.Abs(Area2(o));
            if (a <= 1e-9 * ao || a >= ao * (1 - 1e-9)) return new[] { this };
            split = true;
            var outer = Copy();
            outer.AddInner(loop);
            var inner = Make(From2(pl, inside));
            if (inner == null) return new[] { outer };
            foreach (var l in Inner)
            {
                var l2 = To2(pl, l);
                if (l2.Any(q => Inside(inside, q)) || inside.Any(q => Inside(l2, q))) inner.AddInner(l);
            }
            return new[] { outer, inner };
        }
    }
}
