using Galreren.Geometry;
using Galreren.Model.Elements;
using Newtonsoft.Json;

namespace Galreren.Model.Restrains;

/// <summary>Predefined edge supports, see <see cref="EdgeRestrain.ConvertEdgeSupportToDofs"/>.</summary>
public enum EdgeSupport { None, Simple, DoublePendolum, SimpleOnPlane, Fixed, Custom }

/// <summary>Restraint of degrees of freedom in its local <see cref="CoordinateSystem"/>.</summary>
public abstract class GeometryRestrain : ModelObject
{
    /// <summary>Translations X, Y, Z and rotations ReX, ReY, ReZ about the local axes; UxUy = both in-plane translations.</summary>
    public enum DOF { X, Y, Z, ReX, ReY, ReZ, UxUy }

    /// <summary>Where the restraint acts through the thickness: Single = the pane as a whole, Side1 = its first face,
    /// Front = the faces listed in <see cref="ConstrainedSurfaces"/>.</summary>
    public enum ConstrainedSides { Single, Side1, Front }

    /// <summary>A degree of freedom either restrained or held by a spring (stiffness &gt; 0).</summary>
    public sealed class DofRestrain
    {
        [JsonConstructor]
        public DofRestrain(DOF dof, bool isRestrained, double stiffness) => (Dof, IsRestrained, Stiffness) = (dof, isRestrained, stiffness);

        public DOF Dof { get; }
        public bool IsRestrained { get; }
        public double Stiffness { get; }
        public bool HasStiffness => !IsRestrained && Stiffness > 0;
    }

    public string Name { get; set; } = "";
    public CoordinateSystem CoordinateSystem { get; set; }
    public List<DofRestrain> Restrains { get; set; } = new();
    public ConstrainedSides ConstrainedSide { get; set; }
    public int[] ConstrainedSurfaces { get; set; } = Array.Empty<int>();

    /// <summary>The edge support the restraint comes from (None when set DOF by DOF).</summary>
    public EdgeSupport Origin { get; set; }

    public void AddStiffness(DOF dof, double stiffness) => Set(new DofRestrain(dof, false, stiffness));

    public void AddExternalRestrain(DOF dof) => Set(new DofRestrain(dof, true, 0));

    void Set(DofRestrain restrain)
    {
        Restrains.RemoveAll(r => r.Dof == restrain.Dof);
        Restrains.Add(restrain);
    }

    public override string ToString() =>
        $"{GetType().Name} at {CoordinateSystem?.Origin}: " +
        string.Join(", ", Restrains.Select(r => r.IsRestrained ? $"{r.Dof} fixed" : $"{r.Dof} k={r.Stiffness:0.###}"));
}

public class NodeRestrain : GeometryRestrain
{
    [JsonConstructor]
    NodeRestrain() { }

    public NodeRestrain(NodeElement point, CoordinateSystem coordinateSystem) => (Point, CoordinateSystem) = (point, coordinateSystem);

    public NodeRestrain(NodeElement point, CoordinateSystem coordinateSystem, List<DofRestrain> restrains, string name)
        : this(point, coordinateSystem) => (Restrains, Name) = (new List<DofRestrain>(restrains), name);

    public NodeElement Point { get; set; }
}

public class EdgeRestrain : GeometryRestrain
{
    /// <summary>Local axes: x along the edge, y in the pane across the edge, z normal to the pane.
    /// Simple: z (the pane rests on the edge); DoublePendolum: z and the rotation about the edge (ReX),
    /// sliding in the plane left free; SimpleOnPlane: x, y, z (a hinge line); Fixed: all six.</summary>
    public static EdgeRestrain ConvertEdgeSupportToDofs(EdgeSupport support)
    {
        var restrain = new EdgeRestrain { Origin = support, ConstrainedSide = ConstrainedSides.Single };
        var dofs = support switch
        {
            EdgeSupport.Simple => new[] { DOF.Z },
            EdgeSupport.DoublePendolum => new[] { DOF.Z, DOF.ReX },
            EdgeSupport.SimpleOnPlane => new[] { DOF.X, DOF.Y, DOF.Z },
            EdgeSupport.Fixed => new[] { DOF.X, DOF.Y, DOF.Z, DOF.ReX, DOF.ReY, DOF.ReZ },
            _ => Array.Empty<DOF>()
        };
        foreach (var dof in dofs) restrain.AddExternalRestrain(dof);
        return restrain;
    }
}

/// <summary>Spacer of the air chambers: width (mm) and elastic modulus (MPa).</summary>
public class SpacerRestrain : ModelObject
{
    [JsonConstructor]
    public SpacerRestrain(double width, double elasticModulus) => (Width, ElasticModulus) = (width, elasticModulus);

    public double Width { get; set; }
    public double ElasticModulus { get; set; }
}
