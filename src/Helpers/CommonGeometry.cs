using Rhino.Geometry;

namespace GlassHopper.Helpers
{
    public static class CommonGeometry
    {
        /// <summary>
        /// World Z projected on the plane of the normal, or world Y when the normal is vertical.
        /// </summary>
        public static Vector3d GetDefaultReferenceDirection(Vector3d normal)
        {
            var n = new Vector3d(normal);
            n.Unitize();
            // Within 1e-9 of vertical, Z would project to nothing, so Y is used instead. A normal
            // of (1,0,1) gives (-0.707,0,0.707).
            var reference = Math.Abs(n * Vector3d.ZAxis) > 1 - 1e-9 ? Vector3d.YAxis : Vector3d.ZAxis;
            var direction = reference - (reference * n) * n;
            direction.Unitize();
            return direction;
        }
    }
}
