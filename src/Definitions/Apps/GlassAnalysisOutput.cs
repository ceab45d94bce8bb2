/*
 * Holds the results returned for a job and reads per-node values out of them. Stress and
 * displacement arrays are keyed by combination id and indexed [layer][side][node]. Side 0 is the
 * inside face and side 1 the outside face. Both getters return null for an unknown combination or
 * an out-of-range layer. A static helper maps a stratigraphy element index to its package and
 * pane.
 */
namespace GlassHopper.Definitions.Apps;

using System;
using System.Collections.Generic;
using Galreren.Geometry;
using Galreren.Model.Results;
using Galreren.Model.Results.Glass;
using Galreren.Model.Sections.Glass;
using Point3d = Rhino.Geometry.Point3d; //Do not remove this line.

public class GlassAnalysisOutput
{

    #region Properties

    public Dictionary<Guid, ResultStressF[][][]> ResultStresses { get; set; }

    public Dictionary<Guid, ResultDisplacementF[][][]> ResultDisplacements { get; set; }

    public Dictionary<int, string> Layers { get; set; }

    public GlassPackagesStressesResult[] StressesULS { get; set; }

    public GlassPackagesDisplacementsResult[] DisplacementsSLS { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Each node's displacement components D1, D2 and D3 become the coordinates of a point. The
    /// result is a list of displacement vectors stored as points, in node order.
    /// </summary>
    public List<Point3d> GetVerticesDisplacements(in Guid comboGuid, in int layer, in bool inside)
    {
        if (!ResultDisplacements.TryGetValue(comboGuid, out var resultPackage))
            return null;

        var sideIndex = inside ? 0 : 1;
        if (layer < 0 || layer >= resultPackage.Length)
            return null;
        var nodalResults = resultPackage[layer][sideIndex];

        var points = new List<Point3d>();
        for (var i = 0; i < nodalResults.Length; ++i)
        {
            points.Add(new Point3d(nodalResults[i].D1, nodalResults[i].D2, nodalResults[i].D3));
        }

        return points;
    }

    public ResultStressF[] GetVerticesMeanStresses(in Guid comboGuid, in int layer, in bool outside,
        CoordinateSystem coordinateSystem = null)
    {
        if (!ResultStresses.TryGetValue(comboGuid, out var resultPackage))
            return null;

        var sideIndex = outside ? 1 : 0;
        if (layer < 0 || layer >= resultPackage.Length)
            return null;

        var nodalResults = resultPackage[layer][sideIndex];
        // For a global system the stored array itself is returned, not a copy, so writes by a
        // caller change the held results. Otherwise each node is converted into a new array.
        if (CoordinateSystem.IsCoordinateSystemGlobal(coordinateSystem))
        {
            return nodalResults;
        }

        var transformedResults = new ResultStressF[nodalResults.Length];
        for (var i = 0; i < nodalResults.Length; ++i)
        {
            transformedResults[i] = (ResultStressF) nodalResults[i].ToCoordinateSystem(coordinateSystem);
        }

        return transformedResults;
    }
    
    #endregion

    #region Static methods

    /// <summary>
    /// Every stratigraphy item is counted, panes and air chambers alike, and an air chamber closes
    /// the current package and resets the pane counter. With glass, glass, air, glass: element 3
    /// gives package 1, pane 0, and element 1 gives package 0, pane 1. An empty stratigraphy leaves
    /// package 0, pane -1.
    /// </summary>
    public static void CalcPackagePaneIndices(int element, GlassPlateProperty stratigraphy, out int packageIndex, out int paneIndex)
    {
        packageIndex = 0;
        paneIndex = -1;
        var j = 0;
        for (var i = 0; i < stratigraphy.Count; i++)
        {
            paneIndex++;

            if (element == j)
                break;

            j++;

            if (!stratigraphy[i].IsAirChamber) continue;
            packageIndex++;
            paneIndex = -1;
        }
    }

    #endregion
}
