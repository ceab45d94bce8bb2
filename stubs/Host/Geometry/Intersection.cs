// Plain stand-in for RhinoCommon geometry (brep intersection), written from GlassHopper's calls.
namespace Rhino.Geometry.Intersect;

public static class Intersection
{
    /// <summary>
    /// Plain stand-in: brepB is a closed or tube-like brep (box, sweep) crossing the planar faces of brepA. For each face of
    /// brepA, each closed section of brepB in the face plane clips the face's outer loop (the section taken as convex);
    /// the results are closed polylines. Inner loops of brepA are not subtracted. No intersection points.
    /// </summary>
    public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
    {
        var curves = new List<Curve>();
        foreach (var f in brepA.F)
        {
            var pl = f.Plane;
            var outer = Brep.To2(pl, f.Outer);
            foreach (var (loop, closed) in brepB.Section(pl, tolerance))
            {
                var cut = closed ? Brep.Clip(outer, Brep.To2(pl, loop)) : null;
                if (cut == null || Math.Abs(Brep.Area2(cut)) <= 1e-12 * Math.Abs(Brep.Area2(outer))) continue;
                var pts = Brep.From2(pl, cut);
                pts.Add(pts[0]);
                curves.Add(new PolylineCurve(pts));
            }
        }
        intersectionCurves = curves.ToArray();
        intersectionPoints = Array.Empty<Point3d>();
        // Always true in this stub; RhinoCommon returns false when the intersection fails.
        return true;
    }
}
