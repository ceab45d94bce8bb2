using Rhino.Geometry;

namespace GlassHopper.Extensions
{
    public static class CurveExtensions
    {
        /// <summary>
        /// The segments of a curve, in the curve's direction.
        /// </summary>
        public static IEnumerable<Curve> GetSubCurvesCompat(this Curve curve)
        {
            // A curve that yields no segments is returned as its own single segment.
            return curve.DuplicateSegments() is { Length: > 0 } segments ? segments : new[] { curve };
        }

        /// <summary>
        /// Finds the midpoint by arc length, not by parameter.
        /// </summary>
        public static Point3d PointAtMidCompat(this Curve curve)
        {
            curve.NormalizedLengthParameter(0.5, out double t);
            return curve.PointAt(t);
        }
    }
}
