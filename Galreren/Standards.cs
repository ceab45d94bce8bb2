/*
 * Model objects that pick the design standard for a glass check. An abstract base adds nothing to
 * ModelObject, so the concrete type alone says which standard applies. The EN 16612 variant
 * carries twelve ψ factors (ψ0, ψ1 and ψ2 for summer and winter, pressure and temperature), two
 * material factors and a CC0 flag. The two ASTM variants carry no settings, and the -24 one
 * derives from the -16 one.
 */
namespace Galreren.Model.Standards;

public abstract class Standard : ModelObject { }

/// <summary>EN 16612: combination factors of the climatic actions (ΔP pressure, ΔT temperature), material factors and CC0.</summary>
public class StandardEN16612 : Standard
{
    /// <summary>
    /// No initialisers are given, so every factor is 0 and the CC0 flag is false until a caller
    /// sets them.
    /// </summary>
    public double Psi0ClimateSummerDeltaP { get; set; }
    public double Psi0ClimateSummerDeltaT { get; set; }
    public double Psi0ClimateWinterDeltaP { get; set; }
    public double Psi0ClimateWinterDeltaT { get; set; }
    public double Psi1ClimateSummerDeltaP { get; set; }
    public double Psi1ClimateSummerDeltaT { get; set; }
    public double Psi1ClimateWinterDeltaP { get; set; }
    public double Psi1ClimateWinterDeltaT { get; set; }
    public double Psi2ClimateSummerDeltaP { get; set; }
    public double Psi2ClimateSummerDeltaT { get; set; }
    public double Psi2ClimateWinterDeltaP { get; set; }
    public double Psi2ClimateWinterDeltaT { get; set; }
    public double GammaMA { get; set; }
    public double GammaMv { get; set; }
    public bool ConsequenceClassCC0 { get; set; }
}

/// <summary>ASTM E1300-16.</summary>
public class StandardASTM1300 : Standard { }

/// <summary>ASTM E1300-24.</summary>
public class StandardASTM1300_24 : StandardASTM1300 { }
