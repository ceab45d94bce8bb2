/*
 * Wraps a geometry restraint as Grasshopper geometric data so it can be previewed, transformed and
 * morphed. The restraint's coordinate system is read through VectorConverter into Rhino space and
 * written back through the reverse conversion. Transform and Morph edit a duplicate and return it.
 * The preview draws, for each degree of freedom, an arrow where the DOF is fixed or a zigzag
 * spring where it only has stiffness.
 */
#region

using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Converter;
using Galreren.Model.Restrains;
using Rhino.Geometry;

#endregion

namespace GlassHopper.Definitions;

public class GH_Restraint : GH_GeometricGoo<GeometryRestrain>, IGH_PreviewData
{
    #region Constructors

    public GH_Restraint() { }

    public GH_Restraint(GeometryRestrain r)
    {
        Value = r;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The box is a single point at the restraint's origin, so the restraint has no extent. A null
    /// value gives an empty box.
    /// </summary>
    public override BoundingBox Boundingbox
    {
        get
        {
            if (Value == null)
                return BoundingBox.Empty;

            var origin = VectorConverter.MmToRhino(Value.CoordinateSystem.Origin);
            return new BoundingBox(origin, origin);
        }
    }

    public override string TypeName => "GeometryRestraint";

    public override string TypeDescription => "Defines a geometry restraint";

    public BoundingBox ClippingBox => Boundingbox;

    #endregion

    #region Public methods

    public void DrawViewportMeshes(GH_PreviewMeshArgs args)
    {
        // Not implemented
    }

    /// <summary>
    /// Each DOF draws along its own axis: X in red along V1, Y in green along V2, Z in blue along
    /// V3. A restrained DOF gets an arrow whose line is the axis scaled by 0.0001. A free DOF with
    /// stiffness gets a spring, and a free DOF without stiffness draws nothing.
    /// </summary>
    public void DrawViewportWires(GH_PreviewWireArgs args)
    {
        var origin = VectorConverter.MmToRhino(Value.CoordinateSystem.Origin);
        var v1 = VectorConverter.MmToRhino(Value.CoordinateSystem.V1);
        var v2 = VectorConverter.MmToRhino(Value.CoordinateSystem.V2);
        var v3 = VectorConverter.MmToRhino(Value.CoordinateSystem.V3);

        for (var i = 0; i < Value.Restrains.Count; ++i)
        {
            var restrain = Value.Restrains[i];

            switch (restrain.Dof)
            {
                case GeometryRestrain.DOF.X:
                    if (restrain.IsRestrained)
                        args.Pipeline.DrawArrow(new Line(origin, origin + v1 * 0.0001), Color.Red);
                    else if (restrain.HasStiffness)
                        DrawSpring(origin, v1, Color.Red, args);
                    break;
                case GeometryRestrain.DOF.Y:
                    if (restrain.IsRestrained)
                        args.Pipeline.DrawArrow(new Line(origin, origin + v2 * 0.0001), Color.Green);
                    else if (restrain.HasStiffness)
                        DrawSpring(origin, v2, Color.Green, args);
                    break;
                case GeometryRestrain.DOF.Z:
                    if (restrain.IsRestrained)
                        args.Pipeline.DrawArrow(new Line(origin, origin + v3 * 0.0001), Color.Blue);
                    else if (restrain.HasStiffness)
                        DrawSpring(origin, v3, Color.Blue, args);
                    break;
            }
        }
    }

    #endregion

    #region IGH_GeometricGoo implementation

    public override IGH_GeometricGoo DuplicateGeometry()
    {
        return new GH_Restraint((GeometryRestrain)Value.Clone());
    }

    public override BoundingBox GetBoundingBox(Transform xform)
    {
        // The box comes from a transformed copy and is just the transformed origin point.
        return Transform(xform).Boundingbox;
    }

    /// <summary>
    /// Only the origin and, for a node restraint, the node's position are morphed; the axes V1 to
    /// V3 keep their directions.
    /// </summary>
    public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
    {
        var geometry = new Rhino.Geometry.Point(VectorConverter.MmToRhino(Value.CoordinateSystem.Origin));
        xmorph.Morph(geometry);
        var restrain = (GH_Restraint)DuplicateGeometry();
        restrain.Value.CoordinateSystem.Origin = VectorConverter.RhinoToMm(geometry.Location);
        if (restrain.Value is NodeRestrain node)
            node.Point.Position = VectorConverter.RhinoToMm(xmorph.MorphPoint(VectorConverter.MmToRhino(node.Point.Position)));
        return restrain;
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public override IGH_GeometricGoo Transform(Transform xform)
    {
        var origin = VectorConverter.MmToRhino(Value.CoordinateSystem.Origin);
        var v1 = VectorConverter.MmToRhino(Value.CoordinateSystem.V1);
        var v2 = VectorConverter.MmToRhino(Value.CoordinateSystem.V2);
        var v3 = VectorConverter.MmToRhino(Value.CoordinateSystem.V3);

        // The axes are Vector3d values, so the translation part of xform does not move them, while
        // rotation and scaling do. A scaled axis is stored back without normalizing.
        origin.Transform(xform);
        v1.Transform(xform);
        v2.Transform(xform);
        v3.Transform(xform);

        var rT = (GH_Restraint)DuplicateGeometry();
        rT.Value.CoordinateSystem.Origin = VectorConverter.RhinoToMm(origin);
        rT.Value.CoordinateSystem.V1 = VectorConverter.RhinoToMm(v1);
        rT.Value.CoordinateSystem.V2 = VectorConverter.RhinoToMm(v2);
        rT.Value.CoordinateSystem.V3 = VectorConverter.RhinoToMm(v3);
        // A node restraint also carries its own point, which must follow the same transform as the
        // origin.
        if (rT.Value is NodeRestrain node)
        {
            var position = VectorConverter.MmToRhino(node.Point.Position);
            position.Transform(xform);
            node.Point.Position = VectorConverter.RhinoToMm(position);
        }
        return rT;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The spring size r is 0.004 of the camera distance, which keeps the spring a steady size on
    /// screen. At a distance of 1000, r is 4 and the spring runs 24 units back from the origin
    /// along the negative axis. v lies across both the view direction and the axis and gives the
    /// zigzag its sideways offsets of r. Eight points joined by seven lines form the spring.
    /// </summary>
    private static void DrawSpring(Point3d origin, Vector3d axis, Color color, GH_PreviewWireArgs args)
    {
        var r = args.Viewport.CameraLocation.DistanceTo(origin) * 0.004;

        var v = Vector3d.CrossProduct(args.Viewport.CameraDirection, axis);
        v.Unitize();

        var points = new[]
        {
            origin, origin - axis * r, origin - axis * r * 1.5 + v * r, origin - axis * r * 2.5 - v * r,
            origin - axis * r * 3.5 + v * r, origin - axis * r * 4.5 - v * r, origin - axis * r * 5, origin - axis * r * 6
        };

        var lines = new[]
        {
            new Line(points[0], points[1]), new Line(points[1], points[2]), new Line(points[2], points[3]),
            new Line(points[3], points[4]), new Line(points[4], points[5]), new Line(points[5], points[6]),
            new Line(points[6], points[7])
        };

        args.Pipeline.DrawLines(lines, color, 2);
    }

    #endregion
}
