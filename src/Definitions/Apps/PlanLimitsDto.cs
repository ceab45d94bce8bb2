/*
 * Holds a plan's usage limits, each nullable so that an unset limit stays distinct from zero.
 * Equality compares all twelve limits, with two nulls counting as equal. The hash mixes the same
 * twelve values, so equal instances hash alike. Merge lays one set of limits over another,
 * overwriting only the limits that the other set specifies.
 */
using System;
using Newtonsoft.Json;

namespace GlassHopper.Definitions.Apps;

public class PlanLimitsDto : IEquatable<PlanLimitsDto>
{   
    public int? MaxCalculationsPerWindow { get; set; }

    public int? MaxCalculationsPerDay { get; set; }

    public int? MaxCalculationsConcurrency { get; set; }

    public int? MaxLayers { get; set; }

    public int? MaxHoles { get; set; }

    public int? MaxPackages { get; set; }

    public int? MaxPointLoads { get; set; }

    public int? MaxBarrierLoads { get; set; }

    public double? MaxBoundingBoxArea { get; set; }

    public int? MaxMeshNodes2D { get; set; }

    public int? MaxMeshNodes3D { get; set; }

    public int? MaxCombinationPerAnalysis { get; set; }

    public override bool Equals(object obj)
    {
        // The call goes through the typed overload. Any argument that is not a PlanLimitsDto
        // becomes null there and compares unequal.
        return Equals(obj as PlanLimitsDto);
    }

    public bool Equals(PlanLimitsDto other)
    {
        // The comparison uses lifted == on nullables, so null equals null and null never equals a
        // value. MaxBoundingBoxArea is compared exactly as a double, with no tolerance.
        return other != null &&
               MaxCalculationsPerWindow == other.MaxCalculationsPerWindow &&
               MaxCalculationsPerDay == other.MaxCalculationsPerDay &&
               MaxCalculationsConcurrency == other.MaxCalculationsConcurrency &&
               MaxLayers == other.MaxLayers &&
               MaxHoles == other.MaxHoles &&
               MaxPackages == other.MaxPackages &&
               MaxPointLoads == other.MaxPointLoads &&
               MaxBarrierLoads == other.MaxBarrierLoads &&
               MaxBoundingBoxArea == other.MaxBoundingBoxArea &&
               MaxMeshNodes2D == other.MaxMeshNodes2D &&
               MaxMeshNodes3D == other.MaxMeshNodes3D &&
               MaxCombinationPerAnalysis == other.MaxCombinationPerAnalysis;
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash and adds one limit's hash, so field order affects
        // the result. A null limit contributes 0.
        int hashCode = -859524617;
        hashCode = hashCode * -1521134295 + MaxCalculationsPerWindow.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxCalculationsPerDay.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxCalculationsConcurrency.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxLayers.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxHoles.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxPackages.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxPointLoads.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxBarrierLoads.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxBoundingBoxArea.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxMeshNodes2D.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxMeshNodes3D.GetHashCode();
        hashCode = hashCode * -1521134295 + MaxCombinationPerAnalysis.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(PlanLimitsDto left, PlanLimitsDto right)
    {
        // The default comparer settles the case of two null references or one null reference
        // before calling Equals, so == never dereferences null.
        return EqualityComparer<PlanLimitsDto>.Default.Equals(left, right);
    }

    public static bool operator !=(PlanLimitsDto left, PlanLimitsDto right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Only limits that have a value in other are copied, and nulls in other leave this instance's
    /// limits as they are. If this has MaxLayers 3 and MaxHoles 5, and other has MaxLayers 4 and
    /// MaxHoles null, the result is MaxLayers 4, MaxHoles 5. The other argument must not be null.
    /// </summary>
    public void Merge(PlanLimitsDto other)
    {
        if (other.MaxCalculationsPerWindow.HasValue)
        {
            MaxCalculationsPerWindow = other.MaxCalculationsPerWindow;
        }

        if (other.MaxCalculationsPerDay.HasValue)
        {
            MaxCalculationsPerDay = other.MaxCalculationsPerDay;
        }

        if (other.MaxCalculationsConcurrency.HasValue)
        {
            MaxCalculationsConcurrency = other.MaxCalculationsConcurrency;
        }

        if (other.MaxLayers.HasValue)
        {
            MaxLayers = other.MaxLayers;
        }

        if (other.MaxHoles.HasValue)
        {
            MaxHoles = other.MaxHoles;
        }

        if (other.MaxPackages.HasValue)
        {
            MaxPackages = other.MaxPackages;
        }

        if (other.MaxPointLoads.HasValue)
        {
            MaxPointLoads = other.MaxPointLoads;
        }

        if (other.MaxBarrierLoads.HasValue)
        {
            MaxBarrierLoads = other.MaxBarrierLoads;
        }

        if (other.MaxBoundingBoxArea.HasValue)
        {
            MaxBoundingBoxArea = other.MaxBoundingBoxArea;
        }

        if (other.MaxMeshNodes2D.HasValue)
        {
            MaxMeshNodes2D = other.MaxMeshNodes2D;
        }

        if (other.MaxMeshNodes3D.HasValue)
        {
            MaxMeshNodes3D = other.MaxMeshNodes3D;
        }

        if (other.MaxCombinationPerAnalysis.HasValue)
        {
            MaxCombinationPerAnalysis = other.MaxCombinationPerAnalysis;
        }
    }
}
