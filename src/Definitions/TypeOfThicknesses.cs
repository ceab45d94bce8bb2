/*
 * Three thickness kinds, each with a readable Description label; Nominal, value 0, is the default.
 */
namespace GlassHopper.Definitions
{
    public enum TypeOfThicknesses
    {
        [System.ComponentModel.Description("Nominal Thickness")] Nominal,
        [System.ComponentModel.Description("Minimum Thickness European products")] MinimumEU,
        [System.ComponentModel.Description("Minimum Thickness American products")] MinimumUSA,
    }
}
