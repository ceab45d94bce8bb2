/*
 * One stress check result for a combination: peak stress, resistance, the Wr value, the position
 * and side, whether it lies on a boundary, and the package and pane it belongs to.
 */
using Galreren.Geometry;
using Galreren.Model.FiniteElementAnalysis;

namespace GlassHopper.Definitions;
public class StressesResult
{
    public string ComboName { get; set; }
    public float MaxStress { get; set; }
    public float Resistance { get; set; }
    public float Wr { get; set; }
    public bool OnBoundary { get; set; }
    public Side Side { get; set; }
    public Point3d Position { get; set; }
    public int PackageIndex { get; set; }
    public int PaneIndex { get; set; }

    /// <summary>
    /// Parameterless construction leaves ComboName empty rather than null.
    /// </summary>
    public StressesResult()
    {
        ComboName = string.Empty;
        Position = new Point3d();
    }

    public StressesResult(string comboName, float maxStress, float resistance, float wr, bool onBoundary, Side side, Point3d position, int packageIndex, int paneIndex)
    {
        ComboName = comboName;
        MaxStress = maxStress;
        Resistance = resistance;
        Wr = wr;
        OnBoundary = onBoundary;
        Side = side;
        Position = position;
        PackageIndex = packageIndex;
        PaneIndex = paneIndex;
    }

    /// <summary>
    /// Derived implementation of ToString.
    /// </summary>
    /// <returns>A string representation of the current <see cref="StressesResult"/>.</returns>
    public override string ToString()
    {
        // Package and pane are stored zero-based and shown one-based, so PackageIndex 0 and
        // PaneIndex 2 print as Package:1; Pane:3. Numbers show at most three decimals, so 12.34567
        // prints as 12.346.
        return $"Name:{ComboName}; Package:{PackageIndex + 1}; Pane:{PaneIndex + 1}; Max:{MaxStress:0.###}; Allowable:{Resistance:0.###}; WR:{Wr:0.###}; P:{Position}";
    }
}
