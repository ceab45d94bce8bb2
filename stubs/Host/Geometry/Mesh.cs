// Plain stand-in for RhinoCommon geometry (mesh, mesh face, mesh point, quad remesh parameters), written from GlassHopper's calls.
using Rhino.Geometry.Collections;

namespace Rhino.Geometry;

public struct MeshFace
{
    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }

    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    /// <summary>Equal to C for a triangle.</summary>
    public int D { get; set; }
    public bool IsTriangle => C == D;
    public bool IsQuad => C != D;

    internal int[] Corners => IsTriangle ? new[] { A, B, C } : new[] { A, B, C, D };
}

public class MeshPoint
{
    public Mesh Mesh { get; internal set; }
    public int FaceIndex { get; internal set; }
    /// <summary>Weights of the face corners A, B, C, D.</summary>
    public double[] T { get; internal set; }
    public Point3d Point { get; internal set; }
}

/// <summary>
/// DetectHardEdges and PreserveMeshArrayEdgesMode are stored but never read in this stub, because
/// Brep.QuadGrid reads only TargetEdgeLength and TargetQuadCount. Rhino's quad remesher does take
/// hard-edge detection into account.
/// </summary>
public class QuadRemeshParameters
{
    public double TargetEdgeLength { get; set; }
    public int TargetQuadCount { get; set; } = 2000;
    public bool DetectHardEdges { get; set; } = true;
    public int PreserveMeshArrayEdgesMode { get; set; }
}

public class Mesh : GeometryBase
{
    internal readonly List<Point3f> V = new();
    internal readonly List<MeshFace> F = new();
    internal readonly List<Vector3f> N = new();
    private int version, topologyVersion = -1;
    private TopologyData topology;

    public Mesh()
    {
        Vertices = new MeshVertexList(this);
        Faces = new MeshFaceList(this);
        Normals = new MeshVertexNormalList(this);
        TopologyEdges = new MeshTopologyEdgeList(this);
    }

    public MeshVertexList Vertices { get; }
    public MeshFaceList Faces { get; }
    public MeshVertexNormalList Normals { get; }
    public MeshTopologyEdgeList TopologyEdges { get; }

    /// <summary>
    /// This stub only checks that there are vertices and faces and that every face corner index
    /// lies within the vertex list. RhinoCommon's IsValid runs the core mesh validation, which
    /// checks more than these indices.
    /// </summary>
    public override bool IsValid => V.Count > 0 && F.Count > 0 && F.All(f => f.Corners.All(i => i >= 0 && i < V.Count));

    internal static Point3f ToF(Point3d p) => new((float)p.X, (float)p.Y, (float)p.Z);
    internal void Changed() => version++;

    /// <summary>Quad grid over the brep's planar region (see Brep.QuadGrid).</summary>
    public static Mesh QuadRemeshBrep(Brep brep, QuadRemeshParameters parameters) => brep?.QuadGrid(parameters ?? new QuadRemeshParameters());

    public Mesh DuplicateMesh()
    {
        var r = new Mesh();
        r.V.AddRange(V); r.F.AddRange(F); r.N.AddRange(N);
        return r;
    }

    public override GeometryBase Duplicate() => DuplicateMesh();
    internal override IEnumerable<Point3d> BoxPoints => V.Select(v => (Point3d)v);

    internal override void Map(Func<Point3d, Point3d> f)
    {
        for (int i = 0; i < V.Count; i++) V[i] = ToF(f(V[i]));
        Changed();
        if (N.Count > 0) RebuildNormals();
    }

    /// <summary>Area-weighted (Newell) normal of a face, not unitized.</summary>
    internal Vector3d FaceNormal(MeshFace face)
    {
        var c = face.Corners;
        var n = Vector3d.Zero;
        for (int i = 0; i < c.Length; i++)
        {
            Point3f p = V[c[i]], q = V[c[(i + 1) % c.Length]];
            n += new Vector3d((p.Y - q.Y) * (p.Z + q.Z), (p.Z - q.Z) * (p.X + q.X), (p.X - q.X) * (p.Y + q.Y));
        }
        return n * 0.5;
    }

    /// <summary>Vertex normals as the area-weighted mean of the normals of the faces around each vertex.</summary>
    public bool RebuildNormals()
    {
        var sum = new Vector3d[V.Count];
        foreach (var f in F)
        {
            Vector3d n = FaceNormal(f);
            foreach (int i in f.Corners.Distinct()) sum[i] += n;
        }
        N.Clear();
        foreach (var s in sum)
        {
            Vector3d n = s;
            n.Unitize();
            N.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
        }
        return true;
    }

    public void Append(Mesh other)
    {
        if (other == null) return;
        bool normals = N.Count == V.Count && other.N.Count == other.V.Count;
        int o = V.Count;
        V.AddRange(other.V);
        F.AddRange(other.F.Select(f => new MeshFace(f.A + o, f.B + o, f.C + o, f.D + o)));
        if (normals) N.AddRange(other.N); else N.Clear();
        Changed();
    }

    public MeshPoint ClosestMeshPoint(Point3d testPoint, double maximumDistance)
    {
        MeshPoint best = null;
        double bd = maximumDistance > 0 ? maximumDistance : double.MaxValue;
        for (int fi = 0; fi < F.Count; fi++)
        {
            var f = F[fi];
            foreach (var (a, b, c) in f.IsTriangle ? new[] { (0, 1, 2) } : new[] { (0, 1, 2), (0, 2, 3) })
            {
                var k = f.Corners;
                Point3d p = ClosestOnTriangle(testPoint, V[k[a]], V[k[b]], V[k[c]], out var w);
                double d = p.DistanceTo(testPoint);
                if (d > bd) continue;
                bd = d;
                var t = new double[4];
                t[a] += w[0]; t[b] += w[1]; t[c] += w[2];
                best = new MeshPoint { Mesh = this, FaceIndex = fi, T = t, Point = p };
            }
        }
        return best;
    }

    /// <summary>Closest point of triangle abc to p, with its barycentric weights.</summary>
    internal static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c, out double[] w)
    {
        Vector3d n = Vector3d.CrossProduct(b - a, c - a);
        double nn = n * n;
        if (nn > 0)
        {
            Point3d q = p - n * ((p - a) * n / nn);
            double wa = Vector3d.CrossProduct(b - q, c - q) * n / nn, wb = Vector3d.CrossProduct(c - q, a - q) * n / nn;
            w = new[] { wa, wb, 1 - wa - wb };
            if (w.All(x => x >= 0)) return q;
        }
        var pts = new[] { a, b, c };
        Point3d best = a;
        w = new double[] { 1, 0, 0 };
        double bd = double.MaxValue;
        for (int i = 0; i < 3; i++)
        {
            var line = new Line(pts[i], pts[(i + 1) % 3]);
            double s = Math.Max(0, Math.Min(1, line.ClosestParameter(p)));
            Point3d e = line.PointAt(s);
            if (e.DistanceTo(p) >= bd) continue;
            bd = e.DistanceTo(p);
            best = e;
            w = new double[3];
            w[i] = 1 - s;
            w[(i + 1) % 3] = s;
        }
        return best;
    }

    public Vector3d NormalAt(MeshPoint meshPoint) =>
        NormalAt(meshPoint.FaceIndex, meshPoint.T[0], meshPoint.T[1], meshPoint.T[2], meshPoint.T[3]);

    /// <summary>Vertex normals of the face blended with the corner weights (the face normal when normals are missing).</summary>
    public Vector3d NormalAt(int faceIndex, double t0, double t1, double t2, double t3)
    {
        var f = F[faceIndex];
        Vector3d n = FaceNormal(f);
        if (N.Count == V.Count)
            n = (Vector3d)N[f.A] * t0 + (Vector3d)N[f.B] * t1 + (Vector3d)N[f.C] * t2 + (f.IsQuad ? (Vector3d)N[f.D] * t3 : Vector3d.Zero);
        n.Unitize();
        return n;
    }

    public Mesh Offset(double distance) => Offset(distance, false);

    /// <summary>Vertices moved along their normals; solidify adds the (flipped) original and walls on the naked edges.</summary>
    public Mesh Offset(double distance, bool solidify)
    {
        var src = DuplicateMesh();
        if (src.N.Count != src.V.Count) src.RebuildNormals();
        var off = src.DuplicateMesh();
        for (int i = 0; i < V.Count; i++) off.V[i] = ToF((Point3d)V[i] + (Vector3d)src.N[i] * distance);
        off.RebuildNormals();
        if (!solidify) return off;

        int n = V.Count;
        bool up = distance > 0;
        var r = new Mesh();
        r.V.AddRange(V);
        r.V.AddRange(off.V);
        var topo = Topology;
        foreach (var f in F)
        {
            var c = f.Corners;
            var back = c.Reverse().ToArray();
            AddFace(r, up ? back : c, 0);
            AddFace(r, up ? c : back, n);
            for (int i = 0; i < c.Length; i++)
            {
                int a = c[i], b = c[(i + 1) % c.Length];
                if (topo.FaceCount[topo.EdgeIndex(a, b)] != 1) continue;
                r.F.Add(up ? new MeshFace(a, b, b + n, a + n) : new MeshFace(b, a, a + n, b + n));
            }
        }
        r.RebuildNormals();
        return r;
    }

    private static void AddFace(Mesh m, int[] c, int o) =>
        m.F.Add(c.Length == 3 ? new MeshFace(c[0] + o, c[1] + o, c[2] + o) : new MeshFace(c[0] + o, c[1] + o, c[2] + o, c[3] + o));

    /// <summary>Merges coincident vertices of faces whose normals differ by less than the angle; sharper creases keep separate vertices.</summary>
    public void Weld(double angleToleranceRadians)
    {
        var topo = Topology;
        var clusters = new Dictionary<int, List<(Vector3d n, int v)>>();
        var nv = new List<Point3f>();
        var nf = new List<MeshFace>();
        foreach (var f in F)
        {
            Vector3d fn = FaceNormal(f);
            fn.Unitize();
            var c = f.Corners.Select(i =>
            {
                int tv = topo.VertexOf[i];
                if (!clusters.TryGetValue(tv, out var list)) clusters[tv] = list = new();
                foreach (var (n, v) in list)
                    if (Math.Acos(Math.Max(-1, Math.Min(1, n * fn))) < angleToleranceRadians) return v;
                list.Add((fn, nv.Count));
                nv.Add(V[i]);
                return nv.Count - 1;
            }).ToArray();
            nf.Add(c.Length == 3 ? new MeshFace(c[0], c[1], c[2]) : new MeshFace(c[0], c[1], c[2], c[3]));
        }
        V.Clear(); V.AddRange(nv);
        F.Clear(); F.AddRange(nf);
        Changed();
        RebuildNormals();
    }

    internal TopologyData Topology
    {
        get
        {
            if (topology == null || topologyVersion != version) { topology = new TopologyData(this); topologyVersion = version; }
            return topology;
        }
    }

    /// <summary>Topology vertices (coincident vertices grouped) and the edges between them with their face counts.</summary>
    internal sealed class TopologyData
    {
        public readonly int[] VertexOf;
        public readonly List<Point3d> Positions = new();
        public readonly List<(int, int)> Edges = new();
        public readonly List<int> FaceCount = new();
        private readonly Dictionary<(int, int), int> index = new();

        public TopologyData(Mesh m)
        {
            var ids = new Dictionary<Point3f, int>();
            VertexOf = m.V.Select(v =>
            {
                if (!ids.TryGetValue(v, out int id)) { ids[v] = id = Positions.Count; Positions.Add(v); }
                return id;
            }).ToArray();
            foreach (var f in m.F)
            {
                var c = f.Corners;
                for (int i = 0; i < c.Length; i++)
                {
                    int e = EdgeIndex(c[i], c[(i + 1) % c.Length]);
                    if (e < 0)
                    {
                        int a = VertexOf[c[i]], b = VertexOf[c[(i + 1) % c.Length]];
                        index[(Math.Min(a, b), Math.Max(a, b))] = e = Edges.Count;
                        Edges.Add((Math.Min(a, b), Math.Max(a, b)));
                        FaceCount.Add(0);
                    }
                    FaceCount[e]++;
                }
            }
        }

        /// <summary>Topology edge between two mesh vertices, -1 if none.</summary>
        public int EdgeIndex(int vertexA, int vertexB)
        {
            int a = VertexOf[vertexA], b = VertexOf[vertexB];
            return index.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out int e) ? e : -1;
        }
    }
}
