/*
 * Converts meshes both ways between Rhino and the Galreren mesh type, multiplying each vertex
 * coordinate by a scale factor. Face indices are copied unchanged, which holds because vertices
 * are added in their original order. A null input gives an empty mesh.
 */
using Rhino.Geometry;
using Mesh = Galreren.Geometry.Meshes.Mesh;

namespace GlassHopper.Converter
{
    public class GhMeshConverter
    {
        public static Mesh ToMmMesh(Rhino.Geometry.Mesh mesh, double scale = 1.0)
        {
            var result = new Mesh();
            if (mesh is null)
                return result;

            var vertices = mesh.Vertices.Select(v => new Galreren.Geometry.Point3d(v.X * scale, v.Y * scale, v.Z * scale)
            ).ToArray();
            for (var i = 0; i < vertices.Length; i++)
                result.Vertices.Add(new Galreren.Geometry.Meshes.MeshVertex(vertices[i], Galreren.Geometry.Meshes.Mark.InternalNode));

            for (var i = 0; i < mesh.Faces.Count; ++i)
            {
                var f = mesh.Faces[i];
                // Rhino stores a triangle as a quad whose last two indices match, so such faces
                // become three-node faces.
                if (f.C == f.D)
                    result.Faces.Add(new Galreren.Geometry.Meshes.MeshFace(f.A, f.B, f.C));
                else
                    result.Faces.Add(new Galreren.Geometry.Meshes.MeshFace(f.A, f.B, f.C, f.D));
            }

            result.RegenEdges();
            return result;
        }

        public static Rhino.Geometry.Mesh ToGhMesh(Mesh mesh, double scale = 1.0)
        {
            var result = new Rhino.Geometry.Mesh();
            if (mesh is null)
                return result;

            foreach (var v in mesh.Vertices)
                result.Vertices.Add(v.Position.X * scale, v.Position.Y * scale, v.Position.Z * scale);

            foreach (var f in mesh.Faces)
            {
                // Any face whose node count is not three is written as a quad from its first four
                // nodes.
                if (f.Nodes.Length == 3)
                    result.Faces.AddFace(f.Nodes[0], f.Nodes[1], f.Nodes[2]);
                else
                    result.Faces.AddFace(f.Nodes[0], f.Nodes[1], f.Nodes[2], f.Nodes[3]);
            }

            // Normals are rebuilt because only positions and faces were copied.
            result.RebuildNormals();
            return result;
        }
    }
}
