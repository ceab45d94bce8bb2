using Galreren.Geometry;
using Galreren.Model.FiniteElementAnalysis;
using Galreren.Model.LoadCases;
using Newtonsoft.Json;

namespace Galreren.Model.Loads;

/// <summary>A load of a load case. Pressures in N/mm², accelerations in mm/s².</summary>
public abstract class Load : ModelObject
{
    public LoadCaseBase LoadCase { get; set; }
}

/// <summary>Pressure on an area, with global components P1, P2, P3.</summary>
public class AreaLoad : Load
{
    public Shape Shape { get; set; }
    public double P1 { get; set; }
    public double P2 { get; set; }
    public double P3 { get; set; }
}

/// <summary>Pressure on an area, normal to the pane (positive from inside to outside).</summary>
public class NormalAreaLoad : Load
{
    public Shape Shape { get; set; }
    public double Pressure { get; set; }
}

/// <summary>Pressure normal to the pane on the whole face <see cref="FaceSide"/>.</summary>
public class UniformNormalAreaLoad : Load
{
    [JsonConstructor]
    UniformNormalAreaLoad() { }

    public UniformNormalAreaLoad(double pressure, LoadCaseBase loadCase) => (Pressure, LoadCase) = (pressure, loadCase);

    public double Pressure { get; set; }
    public Side FaceSide { get; set; }
}

/// <summary>Pressure P on the projection of the pane on the plane normal to <see cref="GravityVersor"/> (e.g. snow).</summary>
public class ProjectedLoad : Load
{
    public Vector3d GravityVersor { get; set; }
    public double P { get; set; }
}

/// <summary>Self weight: the layers' mass times <see cref="Acceleration"/> along <see cref="GravityVersor"/>.</summary>
public class GravityLoad : Load
{
    public Vector3d GravityVersor { get; set; }
    public double Acceleration { get; set; }
}

/// <summary>Climatic action on the air chambers: the value of the season against the production value
/// (altitude mm, pressure MPa, temperature °C).</summary>
public class ClimateLoad : Load
{
    [JsonConstructor]
    ClimateLoad() { }

    public ClimateLoad(ClimateLoadCase loadCase, double value, double productionValue) => (LoadCase, Value, ProductionValue) = (loadCase, value, productionValue);

    public double Value { get; set; }
    public double ProductionValue { get; set; }
}
