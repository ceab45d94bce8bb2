/*
 * Holds a surface mesh of vertices and triangle or quad faces given by vertex index. RegenEdges
 * derives the unique undirected edges from the faces and marks the vertices on edges used by a
 * single face as boundary nodes. The JSON converter stores only vertices (with their mark) and
 * faces, then calls RegenEdges after reading, so Edges is always rebuilt and never read from JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galreren.Geometry.Meshes;

/// <summary>
/// The converter writes the mark as its integer value (InternalNode 0, BoundaryNode 1), so
/// reordering the members changes the meaning of stored meshes.
/// </summary>
public enum Mark { InternalNode, BoundaryNode }

public class MeshVertex
{
    public MeshVertex(Point3d position, Mark mark) { Position = position; Mark = mark; }

    public Point3d Position { get; set; }
    public Mark Mark { get; set; }
}

/// <summary>A triangle (3 nodes) or a quad (4 nodes), by vertex index.</summary>
public class MeshFace
{
    public MeshFace(int a, int b, int c) => Nodes = new[] { a, b, c };

    public MeshFace(int a, int b, int c, int d) => Nodes = new[] { a, b, c, d };

    public int[] Nodes { get; }
}

public class Mesh
{
    public List<MeshVertex> Vertices { get; } = new();
    public List<MeshFace> Faces { get; } = new();

    /// <summary>Unique edges (lower vertex index first), as rebuilt by <see cref="RegenEdges"/>.</summary>
    public List<(int A, int B)> Edges { get; } = new();

    /// <summary>Rebuilds the edges from the faces and marks the internal nodes lying on a free edge
    /// (an edge of a single face) as boundary nodes.</summary>
    public void RegenEdges()
    {
        // Counts the faces that use each undirected edge.
        var faceCount = new Dictionary<(int, int), int>();
        foreach (var n in Faces.Select(f => f.Nodes))
            for (var i = 0; i < n.Length; i++)
            {
                // (i + 1) % n closes the loop from the last node back to the first. Putting the
                // lower index first makes (2,5) and (5,2) one key, so face [0,1,2] yields (0,1),
                // (1,2) and (0,2).
                var edge = n[i] < n[(i + 1) % n.Length] ? (n[i], n[(i + 1) % n.Length]) : (n[(i + 1) % n.Length], n[i]);
                faceCount[edge] = faceCount.TryGetValue(edge, out var c) ? c + 1 : 1;
            }
        // Clearing first keeps repeated calls from duplicating edges.
        Edges.Clear();
        Edges.AddRange(faceCount.Keys);
        // An edge used by one face is free, and its end vertices become boundary nodes. Marking
        // only goes one way, so a boundary node is never reset to internal.
        foreach (var edge in faceCount.Where(e => e.Value == 1).Select(e => e.Key))
            foreach (var v in new[] { Vertices[edge.Item1], Vertices[edge.Item2] })
                if (v.Mark == Mark.InternalNode) v.Mark = Mark.BoundaryNode;
    }
}

/// <summary>Writes a mesh as {"Vertices":[[x,y,z,mark],...],"Faces":[[a,b,c(,d)],...]}; edges are rebuilt on reading.</summary>
public class GraphicMeshJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(Mesh);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var mesh = (Mesh)value;
        new JObject
        {
            // Each vertex becomes [x, y, z, mark].
            ["Vertices"] = new JArray(mesh.Vertices.Select(v => new JArray(v.Position.X, v.Position.Y, v.Position.Z, (int)v.Mark))),
            ["Faces"] = new JArray(mesh.Faces.Select(f => new JArray(f.Nodes)))
        }.WriteTo(writer);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) return null;
        var json = JObject.Load(reader);
        var mesh = new Mesh();
        // A missing key reads as an empty list.
        foreach (var v in json["Vertices"] ?? new JArray())
            mesh.Vertices.Add(new MeshVertex(new Point3d((double)v[0], (double)v[1], (double)v[2]), (Mark)(int)v[3]));
        foreach (var f in json["Faces"] ?? new JArray())
            mesh.Faces.Add(f.Count() == 3 ? new MeshFace((int)f[0], (int)f[1], (int)f[2]) : new MeshFace((int)f[0], (int)f[1], (int)f[2], (int)f[3]));
        // Rebuilding the edges can also turn internal vertices that lie on free edges into
        // boundary nodes.
        mesh.RegenEdges();
        return mesh;
    }
}
