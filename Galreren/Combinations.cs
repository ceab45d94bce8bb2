using System.Globalization;
using Galreren.Model.LoadCases;
using Galreren.Utilities.Units;

namespace Galreren.Model.Combinations;

/// <summary>What a combination is checked for. Load Combination offers Unused, Strength and Deflection;
/// the analysis also reads ShortTime (accidental / short-time actions).</summary>
public enum LoadCombinationUsages { Unused, Strength, Deflection, ShortTime }

/// <summary>Limit state, set by the analysis from the usage and the standard; ServiceArea is the value of a
/// combination that has not been through the analysis yet.</summary>
public enum LimitStates { ServiceArea, ULTIMATE_ULS, SERVICEABILITY_SLS, SERVICEABILITY_SLS_W, ACCIDENTAL_1, ACCIDENTAL_1_MS }

/// <summary>
/// A named set of load cases with one coefficient each. AddLoadCaseCoefficient keeps at most one
/// entry per load-case name.
/// </summary>
public abstract class Combination : ModelObject
{
    public class LoadCaseCoefficient
    {
        public LoadCaseBase LoadCase { get; set; }
        public double Coefficient { get; set; }
    }

    public string Name { get; set; } = "";
    public List<LoadCaseCoefficient> Coefficients { get; set; } = new();

    /// <summary>Adds the load case, or sets its coefficient if the combination has it already.</summary>
    public void AddLoadCaseCoefficient(LoadCaseBase loadCase, double coefficient)
    {
        // Load cases are equal by name, so a different instance with the same name updates the
        // existing entry rather than adding a second one.
        var existing = Coefficients.FirstOrDefault(c => Equals(c.LoadCase, loadCase));
        if (existing is null) Coefficients.Add(new LoadCaseCoefficient { LoadCase = loadCase, Coefficient = coefficient });
        else existing.Coefficient = coefficient;
    }
}

public class GlassCombination : Combination
{
    const string NameColumn = "Name", UsageColumn = "Usage";
    double[] _shearModules = Array.Empty<double>();

    /// <summary>Identity of the combination in the results; a clone gets a new one.</summary>
    public Guid Guid { get; set; } = Guid.NewGuid();
    public LoadCombinationUsages Usage { get; set; }
    public LimitStates LimitState { get; set; }

    /// <summary>Shear moduli (MPa) of the interlayers, in stratigraphy order; empty = from the materials.</summary>
    public double[] InterlayersShearModulesOverride
    {
        get => _shearModules;
        set => _shearModules = value ?? Array.Empty<double>();
    }

    /// <summary>The season of its climatic load cases (non-zero coefficients); NoSeason if none or if they disagree.</summary>
    public SeasonsTypes SeasonType
    {
        get
        {
            // Only climate load cases with a non-zero coefficient count. One summer case plus one
            // winter case gives NoSeason, and so does a combination with no climate case.
            var seasons = Coefficients.Where(c => c.Coefficient != 0 && c.LoadCase is ClimateLoadCase).Select(c => c.LoadCase.SeasonType).Distinct().ToList();
            return seasons.Count == 1 ? seasons[0] : SeasonsTypes.NoSeason;
        }
    }

    public override object Clone()
    {
        var clone = (GlassCombination)base.Clone();
        // Without a fresh Guid the copy would share the original's identity in the results.
        clone.Guid = Guid.NewGuid();
        return clone;
    }

    /// <summary>Row of the table "Name, Usage, one column per load case, G1..Gn" (tab-separated, invariant
    /// numbers); shear moduli are written in <paramref name="units"/>.</summary>
    public string ToStringTableRow(List<LoadCaseBase> loadCases, UnitsConvert.PressureUnits units)
    {
        // A tab in the name would shift every following column, so it becomes a space. Usage is
        // written as its integer, which Enum.TryParse accepts when the row is read back.
        var cells = new List<string> { Name.Replace('\t', ' '), ((int)Usage).ToString(CultureInfo.InvariantCulture) };
        // One cell per entry of loadCases, in that order, so the header must list the same cases
        // in the same order. A case the combination lacks is written as 0.
        cells.AddRange(loadCases.Select(lc => Format(Coefficients.FirstOrDefault(c => Equals(c.LoadCase, lc))?.Coefficient ?? 0)));
        // Overrides are held in MPa. Written in kPa, 1.2 MPa becomes 1200.
        cells.AddRange(InterlayersShearModulesOverride.Select(g => Format(UnitsConvert.Convert(g, UnitsConvert.PressureUnits.MPa, units))));
        return string.Join("\t", cells);
    }

    /// <summary>Column index by header name.</summary>
    public static Dictionary<string, int> FromStringTableHeaders(string header)
    {
        var columns = new Dictionary<string, int>();
        var names = header.Split('\t');
        // Blank header cells are skipped. A repeated name keeps its first column, so later
        // duplicates are never read.
        for (var i = 0; i < names.Length; i++)
            if (names[i].Trim() is { Length: > 0 } name && !columns.ContainsKey(name))
                columns[name] = i;
        return columns;
    }

    /// <summary>Reads a row written by <see cref="ToStringTableRow"/>. Load-case columns bind by name to
    /// <paramref name="loadCases"/> (unknown ones are skipped, zeros are left out); G1..Gn are read only when
    /// there is one per interlayer. False if the row has no name or a value is not a number.</summary>
    public bool FromStringTableRow(string row, HashSet<LoadCaseBase> loadCases, int interlayerCount, Dictionary<string, int> headers, UnitsConvert.PressureUnits units)
    {
        var cells = row.Split('\t');
        // A missing column, or a row shorter than the header, reads as an empty cell.
        string Cell(string column) => headers.TryGetValue(column, out var i) && i < cells.Length ? cells[i].Trim() : "";

        if (Cell(NameColumn) is not { Length: > 0 } name) return false;
        var usage = LoadCombinationUsages.Unused;
        // An empty usage cell means Unused. IsDefined rejects a number such as "7", which TryParse
        // alone would accept.
        if (Cell(UsageColumn) is { Length: > 0 } text && !(Enum.TryParse(text, true, out usage) && Enum.IsDefined(typeof(LoadCombinationUsages), usage)))
            return false;

        var coefficients = new List<LoadCaseCoefficient>();
        foreach (var loadCase in loadCases)
        {
            var cell = Cell(loadCase.Name);
            if (cell.Length == 0) continue;
            if (!TryParse(cell, out var coefficient)) return false;
            // Zeros are dropped, so a round trip never keeps a zero coefficient.
            if (coefficient != 0) coefficients.Add(new LoadCaseCoefficient { LoadCase = loadCase, Coefficient = coefficient });
        }

        var shear = new double[interlayerCount];
        for (var i = 0; i < interlayerCount; i++)
        {
            // A missing or non-numeric G cell drops every override, so the materials' values
            // apply. An interlayerCount of 0 gives an empty array.
            if (!TryParse(Cell($"G{i + 1}"), out var g)) { shear = Array.Empty<double>(); break; }
            shear[i] = UnitsConvert.Convert(g, units, UnitsConvert.PressureUnits.MPa);
        }

        // Nothing is assigned until every check has passed, so a false return leaves the
        // combination unchanged.
        Name = name;
        Usage = usage;
        Coefficients = coefficients;
        InterlayersShearModulesOverride = shear;
        return true;
    }

    /// <summary>
    /// "R" keeps enough digits for the value to parse back to the same double.
    /// </summary>
    static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Invariant culture is tried first. "1,5" fails there because Float does not allow thousands
    /// separators, then reads as 1.5 in a culture with a comma decimal.
    /// </summary>
    static bool TryParse(string text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
        double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
}
