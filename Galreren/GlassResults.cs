using Galreren.Geometry;
using Galreren.Model.FiniteElementAnalysis;

namespace Galreren.Model.Results.Glass;

/// <summary>Governing stress check of a combination (ULS).</summary>
public class GlassPackagesStressesResult
{
    public Guid Combination { get; set; }
    public Details MaxWorkingRatioDetails { get; set; }

    public class Details
    {
        /// <summary>Layer index in the stratigraphy.</summary>
        public int Layer { get; set; }
        public float MaxStress { get; set; }
        public float Resistance { get; set; }
        public float Wr { get; set; }
        public bool OnBoundary { get; set; }
        public Side Side { get; set; }
        public Point3d Position { get; set; }
    }
}

/// <summary>Governing deflection check of a combination (SLS).</summary>
public class GlassPackagesDisplacementsResult
{
    public Guid Combination { get; set; }
    public Details MaxWorkingRatioDetails { get; set; }

    public class Details
    {
        /// <summary>Layer index in the stratigraphy.</summary>
        public int Layer { get; set; }
        public float MaxDisplacement { get; set; }
        public float AllowableDisplacement { get; set; }
        public float Wr { get; set; }
        public Point3d Position { get; set; }
    }
}
