/*
 * Grasshopper component that turns an analysis output into check records for serviceability
 * displacements and ultimate stresses. Each record carries its combination name and its package
 * and pane indices. It unwraps the results, the stratigraphy and the combination list in that
 * order, and stops with an error at the first object of the wrong type. For each displacement and
 * stress entry it finds the matching combination by Guid, maps the layer to a package and pane
 * through the stratigraphy, and tracks the largest working ratio. All four outputs are written
 * only at the end, so any early return leaves every output unset.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using Galreren.Model.Results.Glass;
using GlassHopper.Resources;
using System.Drawing;

namespace GlassHopper.Components
{
    public class ResultCheckExtractorComponent : GH_Component
    {
        public ResultCheckExtractorComponent() : base("Checks Extractor", "CE", "Extract the check results of the analysis", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESULTS]) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis Results", "A", "The results of the analysis", GH_ParamAccess.item);
            pManager.AddGenericParameter("Stratigraphy", "S", "Stratigraphy of glass layers", GH_ParamAccess.item);
            pManager.AddGenericParameter("Combinations", "C", "Load combinations", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Displacements", "D", "Displacements check", GH_ParamAccess.list);
            pManager.AddNumberParameter("Displacements Max WR", "DW", "Displacements check, maximum working ratio", GH_ParamAccess.item);
            pManager.AddGenericParameter("Stresses", "S", "Stresses check", GH_ParamAccess.list);
            pManager.AddNumberParameter("Stresses Max WR", "SW", "Stresses check, maximum working ratio", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var wrapper = new GH_ObjectWrapper();
            var results = new GlassAnalysisOutput();
            var combWrappers = new List<GH_ObjectWrapper>();
            var stratWrapper = new GH_ObjectWrapper();
            var strat = new Galreren.Model.Sections.Glass.GlassPlateProperty();
            var combinations = new List<Galreren.Model.Combinations.GlassCombination>();

            // A missing input ends the solve silently. Only an input that is present but of the
            // wrong type raises an error.
            if (!DA.GetData(0, ref wrapper)) return;
            results = wrapper.Value as GlassAnalysisOutput;
            if (results == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong results object");
                return;
            }

            if (!DA.GetData(1, ref stratWrapper)) return;
            strat = stratWrapper.Value as Galreren.Model.Sections.Glass.GlassPlateProperty;
            if (strat == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong stratigraphy object");
                return;
            }

            // Every item must unwrap to a GlassCombination. One bad item aborts the whole solve,
            // and the message reports its zero-based index c.
            if (!DA.GetDataList(2, combWrappers)) return;
            for (int c = 0; c < combWrappers.Count; ++c)
            {
                var combination = combWrappers[c].Value as Galreren.Model.Combinations.GlassCombination;
                if (combination == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong combination object {c} object");
                    return;
                }
                combinations.Add(combination);
            }

            var displacementResults = new List<GH_ObjectWrapper>();
            // The running maximum starts at double.MinValue, so the first Wr always replaces it,
            // even a negative one. The value actually output starts at 0.0, so results with no
            // displacement entries output 0.0 rather than MinValue.
            double maxWrDisplacements = double.MinValue;
            double maxWrDisplacementsResult = 0.0;
            // The results null test repeats the guard above. A null DisplacementsSLS array yields
            // an empty list and a maximum of 0.0.
            if (results != null && results.DisplacementsSLS != null)
            {
                for (int i = 0; i < results.DisplacementsSLS.Length; i++)
                {
                    var details = results.DisplacementsSLS[i].MaxWorkingRatioDetails;

                    // Takes the first combination whose Guid equals the entry's Combination id. If
                    // the input list holds duplicate Guids, the earlier item supplies the name.
                    var comb = combinations.Where(c => c.Guid == results.DisplacementsSLS[i].Combination).FirstOrDefault();
                    string combName = string.Empty;
                    if (comb != null)
                    {
                        combName = comb.Name;
                        // Splits the layer index into a package index and a pane index within that
                        // package, using the stratigraphy, so each record can name a specific
                        // pane.
                        GlassAnalysisOutput.CalcPackagePaneIndices(details.Layer, strat, out int packageIndex, out int paneIndex);
                        displacementResults.Add(new GH_ObjectWrapper(new DisplacementResult(combName, details.MaxDisplacement, details.AllowableDisplacement, details.Wr, details.Position, packageIndex, paneIndex)));

                        // The comparison is strictly greater, so the maximum only rises. For
                        // example, Wr values 0.4, 0.9 and 0.7 leave 0.9.
                        if (details.Wr > maxWrDisplacements)
                        {
                            maxWrDisplacements = details.Wr;
                            maxWrDisplacementsResult = maxWrDisplacements;
                        }
                    }
                    else
                    {
                        // An entry whose combination is missing from the input aborts the solve
                        // and discards the records already built. The combination list must
                        // therefore cover every combination referenced by the results.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Combination not found");
                        return;
                    }

                }
            }

            // The stress pass mirrors the displacement pass over StressesULS. Each record also
            // carries resistance, the boundary flag and the side.
            var stressResults = new List<GH_ObjectWrapper>();
            double maxWrStresses = double.MinValue;
            double maxWrStressesResult = 0.0;
            if (results != null && results.StressesULS != null)
            {
                for (int i = 0; i < results.StressesULS.Length; i++)
                {
                    var details = results.StressesULS[i].MaxWorkingRatioDetails;

                    var comb = combinations.Where(c => c.Guid == results.StressesULS[i].Combination).FirstOrDefault();
                    string combName = string.Empty;
                    if (comb != null)
                    {
                        combName = comb.Name;
                        GlassAnalysisOutput.CalcPackagePaneIndices(details.Layer, strat, out int packageIndex, out int paneIndex);
                        stressResults.Add(new GH_ObjectWrapper(new StressesResult(combName, details.MaxStress, details.Resistance, details.Wr, details.OnBoundary, details.Side, details.Position, packageIndex, paneIndex)));

                        if (details.Wr > maxWrStresses)
                        {
                            maxWrStresses = details.Wr;
                            maxWrStressesResult = maxWrStresses;
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Combination not found");
                        return;
                    }
                }
            }

            // These outputs are reached only when both passes complete without an unmatched
            // combination.
            DA.SetDataList(0, displacementResults);
            DA.SetData(1, maxWrDisplacementsResult);
            DA.SetDataList(2, stressResults);
            DA.SetData(3, maxWrStressesResult);
        }

        protected override Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.ExtractCheckIcon;
            }
        }

        public override Guid ComponentGuid => new Guid("67a9b7e6-5f8b-414d-9737-206c6b35209e");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
