/*
 * Converts quantities between units by scaling. Each unit maps to a factor in a base unit (mm, N,
 * Pa, N/mm), and Convert multiplies by the from/to ratio raised to power. Temperature uses the
 * Celsius–Fahrenheit formula instead.
 */
namespace Galreren.Utilities.Units;

/// <summary>Unit conversions. Each enum has one value per unit.</summary>
public static class UnitsConvert
{
    public enum LengthUnits { mm, cm, m, inch, ft, yd }

    public enum ForceUnits { N, kN, kip, lbf }

    public enum PressureUnits
    {
        Pa, kPa, MPa, psi, psf, ksi
    }

    /// <summary>N/mm (= kN/m), kN/m, lbf/ft and lbf/mm.</summary>
    public enum ForceOverLengthUnits { N_o_mm, kN_o_m, lb_o_ft, lbmm }

    public enum TemperatureUnits { Celsius, Fahrenheit }

    /// <summary>
    /// Inch is in mm and PoundForce in N, so Psi is lbf per square inch expressed in Pa:
    /// 4.4482216152605 / 645.16 × 1e6 ≈ 6894.76.
    /// </summary>
    const double Inch = 25.4, PoundForce = 4.4482216152605, Psi = PoundForce / (Inch * Inch) * 1e6;

    // `power` is the power of the unit (2 converts areas, 3 volumes).
    public static double Convert(double value, LengthUnits from, LengthUnits to, int power = 1) =>
        value * Math.Pow(ToMm(from) / ToMm(to), power);

    public static double Convert(double value, ForceUnits from, ForceUnits to, int power = 1) =>
        value * Math.Pow(ToN(from) / ToN(to), power);

    /// <summary>
    /// For example, 1 MPa gives 1e6 / 6894.76 ≈ 145.04 psi, and 1 psf is Psi / 144 ≈ 47.88 Pa,
    /// since a square foot is 144 square inches.
    /// </summary>
    public static double Convert(double value, PressureUnits from, PressureUnits to, int power = 1) =>
        value * Math.Pow(ToPa(from) / ToPa(to), power);

    public static double Convert(double value, ForceOverLengthUnits from, ForceOverLengthUnits to, int power = 1) =>
        value * Math.Pow(ToNmm(from) / ToNmm(to), power);

    /// <summary>
    /// Takes no power and goes through Celsius, so 100 °C gives 212 °F; equal units return the
    /// value unchanged.
    /// </summary>
    public static double Convert(double value, TemperatureUnits from, TemperatureUnits to)
    {
        var celsius = from == TemperatureUnits.Fahrenheit ? (value - 32) / 1.8 : value;
        return to == TemperatureUnits.Fahrenheit ? celsius * 1.8 + 32 : celsius;
    }

    /// <summary>
    /// A value outside the listed units, such as one cast from an int, throws
    /// ArgumentOutOfRangeException, as in ToN, ToPa and ToNmm.
    /// </summary>
    static double ToMm(LengthUnits u) => u switch
    {
        LengthUnits.mm => 1, LengthUnits.cm => 10, LengthUnits.m => 1000,
        LengthUnits.inch => Inch, LengthUnits.ft => 12 * Inch, LengthUnits.yd => 36 * Inch,
        _ => throw new ArgumentOutOfRangeException(nameof(u))
    };

    static double ToN(ForceUnits u) => u switch
    {
        ForceUnits.N => 1, ForceUnits.kN => 1000, ForceUnits.kip => 1000 * PoundForce, ForceUnits.lbf => PoundForce,
        _ => throw new ArgumentOutOfRangeException(nameof(u))
    };

    static double ToPa(PressureUnits u) => u switch
    {
        PressureUnits.Pa => 1, PressureUnits.kPa => 1e3, PressureUnits.MPa => 1e6,
        PressureUnits.psi => Psi, PressureUnits.psf => Psi / 144, PressureUnits.ksi => Psi * 1000,
        _ => throw new ArgumentOutOfRangeException(nameof(u))
    };

    /// <summary>
    /// N_o_mm and kN_o_m share factor 1 because 1 kN/m = 1000 N / 1000 mm; lbmm maps to PoundForce,
    /// about 4.448 N/mm.
    /// </summary>
    static double ToNmm(ForceOverLengthUnits u) => u switch
    {
        ForceOverLengthUnits.N_o_mm or ForceOverLengthUnits.kN_o_m => 1,
        ForceOverLengthUnits.lb_o_ft => PoundForce / (12 * Inch),
        ForceOverLengthUnits.lbmm => PoundForce,
        _ => throw new ArgumentOutOfRangeException(nameof(u))
    };
}
