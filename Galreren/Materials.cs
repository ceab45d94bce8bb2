/*
 * Models the layer materials. A shared base holds name, density and thermal expansion. Glass
 * subtypes add elastic constants and the classification enums of their design rule, and an air
 * material holds only the base values. The interlayer keeps shear and Young moduli as per-duration
 * tables sorted by load duration, and each table holds moduli sorted by temperature.
 * GetShearModule picks the tables bracketing a duration and interpolates linearly in temperature
 * inside each one, then in log(duration) between them. A silicone type outside the hierarchy takes
 * part only in value equality.
 */
using Newtonsoft.Json;

namespace Galreren.Model.Materials;

/// <summary>Material of a layer. Units: MPa, the density and 1/°C as given by the plug-in.</summary>
public abstract class Material : ModelObject
{
    public string Name { get; set; } = "";
    public double Density { get; set; }
    public double AlfaThermalExpansion { get; set; }
}

public abstract class GlassMaterial : Material
{
    /// <summary>
    /// Glass stiffness: Young's modulus and the Poisson ratio Ni.
    /// </summary>
    public double ElasticModulus { get; set; }
    public double Ni { get; set; }
}

public class GlassMaterialEn16612 : GlassMaterial
{
    public enum GlassTypes { Float, Drawn, Enamelled, Patterned, EnamelledPatterned, Polished, PatternedWired }
    public enum SurfaceTreatments { AsProduced, SandBlasted }
    public enum PrestressTypes { Annealed, Thermally, Heat, Chemically }
    public enum ManufactoringProcesses { None, Horizontal, Vertical }
    public enum GlassEdgeTypes { AsCut, Arrissed, Ground, SmoothGround, Polished, Sawn, Other, Seamed }

    [JsonConstructor]
    GlassMaterialEn16612() { }

    public GlassMaterialEn16612(string name, double elasticModulus, double ni, double characteristicStrength, double density, double alfaThermalExpansion,
        GlassTypes glassType, SurfaceTreatments surfaceTreatment, PrestressTypes prestressType, ManufactoringProcesses manufactoringProcess, GlassEdgeTypes edgeType)
    {
        (Name, ElasticModulus, Ni, CharacteristicStrength, Density, AlfaThermalExpansion) = (name, elasticModulus, ni, characteristicStrength, density, alfaThermalExpansion);
        (GlassType, SurfaceTreatment, PrestressType, ManufactoringProcess, EdgeType) = (glassType, surfaceTreatment, prestressType, manufactoringProcess, edgeType);
    }

    /// <summary>f_g;k, MPa.</summary>
    public double CharacteristicStrength { get; set; }
    public GlassTypes GlassType { get; set; }
    public SurfaceTreatments SurfaceTreatment { get; set; }
    public PrestressTypes PrestressType { get; set; }
    public ManufactoringProcesses ManufactoringProcess { get; set; }
    public GlassEdgeTypes EdgeType { get; set; }
}

/// <summary>Glass to ASTM E1300-16.</summary>
public class GlassMaterialAstm : GlassMaterial
{
    /// <summary>
    /// Explicit values fix the numbers each prestress type has as an integer.
    /// </summary>
    public enum PrestressTypes { Annealed = 1, HeatStrengthened = 2, FullyTempered = 3 }

    /// <summary>
    /// Protected, so that the E1300-24 subclass can chain to it through its own constructors.
    /// </summary>
    [JsonConstructor]
    protected GlassMaterialAstm() { }

    public GlassMaterialAstm(string name, double elasticModulus, double ni, double density, double alfaThermalExpansion,
        PrestressTypes prestressType, double probabilityOfBreakage, double psiSurface)
    {
        (Name, ElasticModulus, Ni, Density, AlfaThermalExpansion) = (name, elasticModulus, ni, density, alfaThermalExpansion);
        (PrestressType, ProbabilityOfBreakage, PsiSurface) = (prestressType, probabilityOfBreakage, psiSurface);
    }

    public PrestressTypes PrestressType { get; set; }

    /// <summary>Probability of breakage (e.g. 0.008 = 8/1000).</summary>
    public double ProbabilityOfBreakage { get; set; }

    /// <summary>Surface factor.</summary>
    public double PsiSurface { get; set; }
}

/// <summary>Glass to ASTM E1300-24.</summary>
public class GlassMaterialAstm24 : GlassMaterialAstm
{
    [JsonConstructor]
    GlassMaterialAstm24() { }

    public GlassMaterialAstm24(string name, double elasticModulus, double ni, double density, double alfaThermalExpansion,
        PrestressTypes prestressType, double probabilityOfBreakage, double psiSurface)
        : base(name, elasticModulus, ni, density, alfaThermalExpansion, prestressType, probabilityOfBreakage, psiSurface) { }
}

/// <summary>Gas of an air chamber.</summary>
public class AirMaterial : Material
{
    [JsonConstructor]
    AirMaterial() { }

    public AirMaterial(string name, double density, double alfaThermalExpansion) =>
        (Name, Density, AlfaThermalExpansion) = (name, density, alfaThermalExpansion);
}

/// <summary>Interlayer with shear and Young moduli (MPa) tabulated by load duration (s) and temperature (°C).</summary>
public class InterlayerMaterial : Material, IEquatable<InterlayerMaterial>
{
    /// <summary>
    /// Only classifies the interlayer. Nothing in this class branches on it.
    /// </summary>
    public enum InterlayerType { Generic, PVB, EVA, Ionoplast, Other }

    public InterlayerMaterial() { }

    public InterlayerMaterial(string name, double elasticModulusTension, double ni, double density, double alfaThermalExpansion) =>
        (Name, ElasticModulusTension, Ni, Density, AlfaThermalExpansion) = (name, elasticModulusTension, ni, density, alfaThermalExpansion);

    public Guid Guid { get; set; }
    public InterlayerType Type { get; set; }
    public double ElasticModulusTension { get; set; }
    public double Ni { get; set; }
    /// <summary>
    /// SortedSet orders through CompareTo, which compares only LoadDuration. A second table with an
    /// existing duration counts as a duplicate and is not added, so each duration has exactly one
    /// table.
    /// </summary>
    public SortedSet<LoadDurationModules> ShearModulus { get; set; } = new();
    public SortedSet<LoadDurationModules> YoungModulus { get; set; } = new();

    /// <summary>
    /// ??= recreates the set if it was set to null, for example by deserialization, before merging.
    /// </summary>
    public void AddLoadDurationShearModules(List<LoadDurationModules> modules) => (ShearModulus ??= new()).UnionWith(modules);

    public void AddLoadDurationYoungModules(List<LoadDurationModules> modules) => (YoungModulus ??= new()).UnionWith(modules);

    /// <summary>Shear modulus (MPa) for a load duration (s) at a temperature (°C).
    /// Rule: within each duration table G is linear in temperature; between the two tables bracketing the
    /// duration it is linear in log(duration); outside the tables the nearest duration / end temperature is
    /// used (clamp), and <paramref name="temperature"/> returns clamped to the range of the tables used.
    /// Without tables it is the material's own E / (2 (1 + ν)).</summary>
    public double GetShearModule(double duration, ref double temperature)
    {
        // Tables without temperatures are skipped because ModuleAt cannot answer for them. The
        // list keeps ascending duration order.
        var tables = ShearModulus?.Where(t => t.Temperatures.Length > 0).ToList() ?? new();
        if (tables.Count == 0)
            return ElasticModulusTension / (2 * (1 + Ni));

        // Index of the first table whose duration reaches the requested one, or -1 when the
        // duration exceeds all of them.
        var upper = tables.FindIndex(t => t.LoadDuration >= duration);
        // If no table is long enough, the longest table is used twice. If the first table already
        // reaches the duration, it is used twice. Otherwise a and b are the tables just below and
        // at or above the duration.
        var (a, b) = upper < 0 ? (tables[tables.Count - 1], tables[tables.Count - 1]) : upper == 0 ? (tables[0], tables[0]) : (tables[upper - 1], tables[upper]);
        // Clamps to the lower of the two first temperatures and the higher of the two last
        // temperatures. With ranges 0–60 and 10–80, a request of 90 becomes 80.
        temperature = Math.Max(Math.Min(a.Temperatures[0], b.Temperatures[0]), Math.Min(temperature, Math.Max(a.Temperatures[a.Temperatures.Length - 1], b.Temperatures[b.Temperatures.Length - 1])));

        // ModuleAt clamps again per table, so a table whose range is narrower than the clamp uses
        // its end modulus.
        double ga = a.ModuleAt(temperature), gb = b.ModuleAt(temperature);
        // A single table means no interpolation over duration. The ReferenceEquals test works
        // because both variables then hold the same object.
        if (ReferenceEquals(a, b)) return ga;
        // Guards the logarithm against zero or negative durations by flooring them at 1e-9 s.
        double Log(double s) => Math.Log(Math.Max(s, 1e-9));
        // With tables at 3 s (G 100) and 600 s (G 10), a 60 s load gives ln(20)/ln(200) ≈ 0.565,
        // so G ≈ 100 − 90·0.565 ≈ 49.1. Durations are unique in the sorted set, so the denominator
        // is not zero.
        return ga + (gb - ga) * (Log(duration) - Log(a.LoadDuration)) / (Log(b.LoadDuration) - Log(a.LoadDuration));
    }

    /// <summary>
    /// Compares the tables in sorted duration order through LoadDurationModules.Equals. A null set
    /// compares like an empty one.
    /// </summary>
    public bool Equals(InterlayerMaterial other) =>
        other is not null && Guid == other.Guid && Name == other.Name && Type == other.Type &&
        ElasticModulusTension.Equals(other.ElasticModulusTension) && Ni.Equals(other.Ni) &&
        Density.Equals(other.Density) && AlfaThermalExpansion.Equals(other.AlfaThermalExpansion) &&
        (ShearModulus ?? new()).SequenceEqual(other.ShearModulus ?? new()) &&
        (YoungModulus ?? new()).SequenceEqual(other.YoungModulus ?? new());

    public override bool Equals(object obj) => Equals(obj as InterlayerMaterial);

    /// <summary>
    /// Hashes a subset of the fields that Equals compares, so equal materials get equal hashes.
    /// </summary>
    public override int GetHashCode() => (Guid, Name, ElasticModulusTension).GetHashCode();

    /// <summary>Moduli at one load duration, by temperature (kept sorted).</summary>
    public class LoadDurationModules : IComparable<LoadDurationModules>, IEquatable<LoadDurationModules>
    {
        /// <summary>Seconds.</summary>
        public double LoadDuration { get; set; }
        /// <summary>
        /// Parallel arrays: Modules[i] belongs to Temperatures[i].
        /// </summary>
        public double[] Temperatures { get; set; } = Array.Empty<double>();
        public double[] Modules { get; set; } = Array.Empty<double>();

        public void AddTemperatures(double[] temperatures, double[] moduli)
        {
            if (temperatures.Length != moduli.Length)
                throw new ArgumentException("One modulus per temperature is expected.");
            // Merges the existing rows with the new ones and sorts them by temperature. OrderBy is
            // stable, so with a repeated temperature the existing row stays before the new one,
            // and both are kept.
            var rows = Temperatures.Zip(Modules, (t, m) => (t, m)).Concat(temperatures.Zip(moduli, (t, m) => (t, m))).OrderBy(r => r.t).ToList();
            Temperatures = rows.Select(r => r.t).ToArray();
            Modules = rows.Select(r => r.m).ToArray();
        }

        /// <summary>
        /// Expects non-empty arrays sorted by temperature. Below the first temperature it returns
        /// the first modulus, and above the last it returns the last.
        /// </summary>
        internal double ModuleAt(double temperature)
        {
            var i = Array.FindIndex(Temperatures, t => t >= temperature);
            if (i < 0) return Modules[Modules.Length - 1];
            if (i == 0 || Temperatures[i] == temperature) return Modules[i];
            // With temperatures [20, 40] and moduli [10, 2], t = 30 gives i = 1 and 10 + (2 −
            // 10)·(10/20) = 6.
            return Modules[i - 1] + (Modules[i] - Modules[i - 1]) * (temperature - Temperatures[i - 1]) / (Temperatures[i] - Temperatures[i - 1]);
        }

        /// <summary>
        /// Ordering by duration alone is what makes the owning SortedSet keep one table per
        /// duration.
        /// </summary>
        public int CompareTo(LoadDurationModules other) => LoadDuration.CompareTo(other.LoadDuration);

        public bool Equals(LoadDurationModules other) =>
            other is not null && LoadDuration.Equals(other.LoadDuration) && Temperatures.SequenceEqual(other.Temperatures) && Modules.SequenceEqual(other.Modules);

        public override bool Equals(object obj) => Equals(obj as LoadDurationModules);

        /// <summary>
        /// Uses only the duration and the table length, which stay equal whenever Equals holds.
        /// </summary>
        public override int GetHashCode() => (LoadDuration, Temperatures.Length).GetHashCode();
    }
}

/// <summary>Structural silicone from the catalogue; E in MPa.</summary>
public class SiliconeMaterial : IEquatable<SiliconeMaterial>
{
    public string Name { get; set; } = "";
    public double E { get; set; }

    /// <summary>
    /// Two silicones are equal when both their name and modulus match.
    /// </summary>
    public bool Equals(SiliconeMaterial other) => other is not null && Name == other.Name && E.Equals(other.E);

    public override bool Equals(object obj) => Equals(obj as SiliconeMaterial);

    public override int GetHashCode() => (Name, E).GetHashCode();
}
