/*
 * Grasshopper component that extracts per-vertex displacements and one chosen stress component for
 * a single combination, glass layer and face side from an analysis output. A combination is chosen
 * by its position in the key order of ResultStresses and ResultDisplacements, not by name or Guid.
 * Stresses come from GetVerticesMeanStresses and are reduced to one number per vertex according to
 * the stress component index. Displacements come from GetVerticesDisplacements.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using Galreren.Model.Results;
using GlassHopper.Resources;
using Rhino.Geometry;
using System.Drawing;

namespace GlassHopper.Components
{
    public class ResultExtractorComponent : GH_Component
    {
        public ResultExtractorComponent() : base("Result Extractor", "RE", "Extract the results of the analysis", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESULTS]) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Analysis Results", "A", "The results of the analysis", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "M", "The quad mesh representing the glass", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Combination", "C", "Index of the combination results", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Glass Layer", "L", "Index of the glass layer (from Outside to Inside)", GH_ParamAccess.item, 0);

            pManager.AddIntegerParameter("Face Side", "F", "Side of the glass layer face. Outside: 0, Inside: 1", GH_ParamAccess.item, 0);
            // pManager[4] is the parameter added just above. Casting it to Param_Integer lets it
            // offer named values, mapping Outside to 0 and Inside to 1.
            var faceSideParam = pManager[4] as Grasshopper.Kernel.Parameters.Param_Integer;
            faceSideParam.AddNamedValue("Outside", 0);
            faceSideParam.AddNamedValue("Inside", 1);

            pManager.AddIntegerParameter("Stress Component", "S", "The stress component to extract", GH_ParamAccess.item, 0);
            // Indices 0 to 6 here must stay in step with the switch in SolveInstance, which maps
            // each index to a field of the mean stress records.
            var stressComponentParam = pManager[5] as Grasshopper.Kernel.Parameters.Param_Integer;
            stressComponentParam.AddNamedValue("σid", 0);
            stressComponentParam.AddNamedValue("σx", 1);
            stressComponentParam.AddNamedValue("σy", 2);
            stressComponentParam.AddNamedValue("σ1", 3);
            stressComponentParam.AddNamedValue("σ2", 4);
            stressComponentParam.AddNamedValue("σ3", 5);
            stressComponentParam.AddNamedValue("τxy", 6);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddVectorParameter("Displacements", "D", "Displacements of the nodes", GH_ParamAccess.list);
            pManager.AddNumberParameter("Stresses", "S", "Stresses in the nodes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var wrapper = new GH_ObjectWrapper();
            var glassResults = new GlassAnalysisOutput();
            var mesh = new Rhino.Geometry.Mesh();

            int comb = 0;
            int glassLayerIndex = 0;
            int sideIndex = 0;
            int compIndex = 0;

            // All six inputs are required. Any failed read ends the solve with no outputs and no
            // message.
            if (!DA.GetData(0, ref wrapper)) return;
            if (!DA.GetData(1, ref mesh)) return;
            if (!DA.GetData(2, ref comb)) return;
            if (!DA.GetData(3, ref glassLayerIndex)) return;
            if (!DA.GetData(4, ref sideIndex)) return;
            if (!DA.GetData(5, ref compIndex)) return;

            glassResults = wrapper.Value as GlassAnalysisOutput;
            if (glassResults == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong results object");
                return;
            }

            // Checks the upper bound against both dictionaries, so one comb index picks the same
            // position in each. A negative index passes this check, then fails the lower-bound
            // tests below, leaving both outputs empty.
            if (glassResults.ResultStresses == null || glassResults.ResultDisplacements == null || comb >= glassResults.ResultStresses.Count || comb >= glassResults.ResultDisplacements.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Combination index is greater than combinations in results");
                return;
            }

            // Keys are taken in dictionary enumeration order, so comb picks the comb-th key. For
            // example, comb 2 takes the third key.
            var stressCombs = glassResults.ResultStresses.Keys.ToArray();
            double[] stresses = Array.Empty<double>();
            if (comb >= 0 && comb < stressCombs.Length)
            {
                // The side flag is sideIndex == 0, so Outside (0) passes true. The last argument
                // is null.
                var meanStresses = glassResults.GetVerticesMeanStresses(stressCombs[comb], glassLayerIndex, sideIndex == 0, null);
                if (meanStresses != null)
                {
                    // A compIndex outside 0 to 6 matches no case and leaves stresses empty. Each
                    // case casts its field to double for the number output.
                    switch (compIndex)
                    {
                        case 0:
                            stresses = meanStresses.Select(v => (double)v.SVM).ToArray();
                            break;

                        case 1:
                            stresses = meanStresses.Select(v => (double)v.Sxx).ToArray();
                            break;

                        case 2:
                            stresses = meanStresses.Select(v => (double)v.Syy).ToArray();
                            break;

                        case 3:
                            stresses = meanStresses.Select(v => (double)v.S11).ToArray();
                            break;

                        case 4:
                            stresses = meanStresses.Select(v => (double)v.S22).ToArray();
                            break;

                        case 5:
                            stresses = meanStresses.Select(v => (double)v.S33).ToArray();
                            break;

                        case 6:
                            stresses = meanStresses.Select(v => (double)v.Sxy).ToArray();
                            break;
                    }
                }

            }

            var displacementCombs = glassResults.ResultDisplacements.Keys.ToArray();
            var displacements = new List<Point3d>();
            if (comb >= 0 && comb < displacementCombs.Length)
            {
                // Here the flag is sideIndex == 1, so Inside passes true, the opposite of the test
                // used in the stress call.
                displacements = glassResults.GetVerticesDisplacements(displacementCombs[comb], glassLayerIndex, sideIndex == 1);
            }

            DA.SetDataList(0, displacements);
            DA.SetDataList(1, stresses);
        }

        protected override Bitmap Icon
        {
            get
            {
                return GlassHopper.Resources.Resources.ExtractIcon;
            }
        }

        public override Guid ComponentGuid => new Guid("967fc1ff-4b9a-4d3a-a5bb-aba40a037abb");

        public override GH_Exposure Exposure => GH_Exposure.secondary;
    }
}
