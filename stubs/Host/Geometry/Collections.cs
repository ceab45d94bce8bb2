// Plain stand-in for RhinoCommon geometry (mesh vertex, face, normal and topology edge lists), written from GlassHopper's calls.
using System.Collections;

namespace Rhino.Geometry.Collections;

public class MeshVertexList : IEnumerable<Point3f>
{
    private readonly Mesh m;
    internal MeshVertexList(Mesh mesh) { m = mesh; }

    public int Count => m.V.Count;

    public Point3f this[int index]
    {
        get => m.V[index];
        set { m.V[index] = value; m.Changed(); }
    }

    public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

    public int Add(Point3d vertex)
    {
        m.V.Add(Mesh.ToF(vertex));
        m.Changed();
        return m.V.Count - 1;
    }

    public bool SetVertex(int index, Point3d vertex)
    {
        if (index < 0 || index >= Count) return false;
        this[index] = Mesh.ToF(vertex);
        return true;
    }

    public IEnumerator<Point3f> GetEnumerator() => m.V.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class MeshFaceList : IEnumerable<MeshFace>
{
    private readonly Mesh m;
    internal MeshFaceList(Mesh mesh) { m = mesh; }

    public int Count => m.F.Count;
    public MeshFace this[int index] => m.F[index];

    public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));

    public int AddFace(MeshFace face)
    {
        m.F.Add(face);
        m.Changed();
        return m.F.Count - 1;
    }

    public IEnumerator<MeshFace> GetEnumerator() => m.F.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Vertex normals; empty until computed (Count == 0 on a new mesh).</summary>
public class MeshVertexNormalList : IEnumerable<Vector3f>
{
    private readonly Mesh m;
    internal MeshVertexNormalList(Mesh mesh) { m = mesh; }

    public int Count => m.N.Count;
    public Vector3f this[int index] => m.N[index];

    public IEnumerator<Vector3f> GetEnumerator() => m.N.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Edges between topology vertices (coincident vertices count once).</summary>
public class MeshTopologyEdgeList
{
    private readonly Mesh m;
    internal MeshTopologyEdgeList(Mesh mesh) { m = mesh; }

    public int Count => m.Topology.Edges.Count;

    public Line EdgeLine(int topologyEdgeIndex)
    {
        var t = m.Topology;
        var (i, j) = t.Edges[topologyEdgeIndex];
        return new Line(t.Positions[i], t.Positions[j]);
    }
}
