/*
 * Converts points and vectors between Rhino and Galreren geometry types in both directions by
 * copying X, Y and Z unchanged, with no scale factor, unlike GhMeshConverter.
 */
using Rhino.Geometry;
using Galreren.Geometry;
using Point3d = Galreren.Geometry.Point3d;
using Vector3d = Galreren.Geometry.Vector3d;

namespace GlassHopper.Converter
{
    public class VectorConverter
    {
        /// <summary>
        /// The overloads differ only in parameter type, so the argument's type picks the direction.
        /// </summary>
        public static Point3d RhinoToMm(Rhino.Geometry.Point3d pt)
        {
            return new Point3d(pt.X, pt.Y, pt.Z);
        }

        public static Rhino.Geometry.Point3d MmToRhino(Point3d pt)
        {
            return new Rhino.Geometry.Point3d(pt.X, pt.Y, pt.Z);
        }

        public static Vector3d RhinoToMm(Rhino.Geometry.Vector3d vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public static Rhino.Geometry.Vector3d MmToRhino(Vector3d vector)
        {
            return new Rhino.Geometry.Vector3d(vector.X, vector.Y, vector.Z);
        }
    }
}
