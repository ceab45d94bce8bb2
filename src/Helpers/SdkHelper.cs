/*
 * Wraps the RhinoCommon Plane constructors: one from an origin, an x-axis point and a point on the
 * plane, one from an origin and a normal.
 */
using Rhino.Geometry;

namespace GlassHopper.Helpers
{
    /// <summary>
    /// Plane constructors across RhinoCommon versions.
    /// </summary>
    public static class SdkHelper
    {
        public static Plane CreateFromPointsCompat(Point3d origin, Point3d xPoint, Point3d yPoint) => new Plane(origin, xPoint, yPoint);

        public static Plane CreateFromNormalCompat(Point3d origin, Vector3d normal) => new Plane(origin, normal);
    }
}
