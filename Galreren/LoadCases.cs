using Newtonsoft.Json;

namespace Galreren.Model.LoadCases;

/// <summary>Season of a combination: from its climatic load cases (same values as <see cref="ClimateLoadCase.Seasons"/>).</summary>
public enum SeasonsTypes { Summer, Winter, NoSeason }

/// <summary>A load case. Two load cases are equal when they have the same name: the loads and the
/// combinations each carry their own instance and meet by name.</summary>
public abstract class LoadCaseBase : ModelObject, IEquatable<LoadCaseBase>
{
    public string Name { get; set; } = "";

    /// <summary>Seconds.</summary>
    public double LoadDuration { get; set; }

    public abstract SeasonsTypes SeasonType { get; }

    /// <summary>
    /// Only the ordinal, case-sensitive name is compared, so a LoadCase and a ClimateLoadCase with
    /// the same name are equal.
    /// </summary>
    public bool Equals(LoadCaseBase other) => other is not null && Name == other.Name;

    public override bool Equals(object obj) => Equals(obj as LoadCaseBase);

    /// <summary>
    /// The hash comes from Name. Renaming a load case while it sits in a HashSet or dictionary
    /// makes it unfindable there.
    /// </summary>
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
}

public class LoadCase : LoadCaseBase
{
    public enum LoadCaseTypes { SelfWeight, WindPressure, WindSuction, Snow, ConcentratedLoad, Accidental, UserSet }

    /// <summary>
    /// Parameterless constructor for Json.NET deserialisation.
    /// </summary>
    [JsonConstructor]
    LoadCase() { }

    public LoadCase(string name, LoadCaseTypes type) => (Name, Type) = (name, type);

    public LoadCaseTypes Type { get; set; }

    public override SeasonsTypes SeasonType => SeasonsTypes.NoSeason;
}

public class ClimateLoadCase : LoadCaseBase
{
    public enum Seasons { Summer, Winter }

    public enum ClimateTypes { Temperature, Altitude, AtmosphericPressure }

    [JsonConstructor]
    ClimateLoadCase() { }

    public ClimateLoadCase(string name, Seasons season, ClimateTypes climateType) => (Name, Season, ClimateType) = (name, season, climateType);

    public Seasons Season { get; set; }
    public ClimateTypes ClimateType { get; set; }

    /// <summary>
    /// The cast relies on Seasons and SeasonsTypes sharing Summer = 0 and Winter = 1.
    /// </summary>
    public override SeasonsTypes SeasonType => (SeasonsTypes)Season;
}
