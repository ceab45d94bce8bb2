/*
 * Holds one combination's governing displacement check, found by combination name and zero-based
 * package and pane indices, and prints it as a single line.
 */
using Galreren.Geometry;

namespace GlassHopper.Definitions;
public class DisplacementResult
{
    public string ComboName { get; set; }
    public float MaxDisplacement { get; set; }
    public float AllowableDisplacement { get; set; }
    public float Wr { get; set; }
    public Point3d Position { get; set; }
    public int PackageIndex { get; set; }
    public int PaneIndex { get; set; }

    public DisplacementResult(string comboName, float maxDisplacement, float allowableDisplacement, float wr, Point3d position, int packageIndex, int paneIndex)
    {
        ComboName = comboName;
        MaxDisplacement = maxDisplacement;
        AllowableDisplacement = allowableDisplacement;
        Wr = wr;
        Position = position;
        PackageIndex = packageIndex;
        PaneIndex = paneIndex;
    }

    public override string ToString()
    {
        // Indices print one-based, so PackageIndex 0 shows as Package:1; numbers keep at most
        // three decimals, so 12.34567 prints as 12.346.
        return $"Name:{ComboName}; Package:{PackageIndex + 1}; Pane:{PaneIndex + 1}; Max:{MaxDisplacement:0.###}; Allowable:{AllowableDisplacement:0.###}; WR:{Wr:0.###}; P:{Position}";
    }
}
