/*
 * Copies input load combinations and sets per-interlayer shear modulus overrides on each copy,
 * based on the loads the combination uses and a seasonal reference temperature. SolveInstance
 * checks its four inputs in order and resolves one interlayer material per interlayer of the
 * stratigraphy. It then calls SetShearOverrides for each combination, which chains
 * GetCombinationLoads, GetTemperature and AddShearModules. Any input of the wrong type, bad
 * interlayer material or unmatched load case stops the whole solve with an error and no output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Galreren.Model.Combinations;
using Galreren.Model.LoadCases;
using Galreren.Model.Loads;
using Galreren.Model.Materials;
using Galreren.Model.Sections.Glass;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GlassHopper.Components
{
    public class LoadCombinationShearComponent : GH_Component
    {
        public LoadCombinationShearComponent()
          : base("Add Shear to Combinations", "SC", "Add shear rigidity to load combinations", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.LOADS])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Combinations", "C", "Load combinations", GH_ParamAccess.list);
            pManager.AddGenericParameter("Stratigraphy", "S", "Stratigraphy of glass layers", GH_ParamAccess.item);
            pManager.AddGenericParameter("Loads", "C", "Applied loads", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reference temperatures", "T", "Reference temperatures used for bonding stiffness calculation", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Combinations with shear", "C", "Load combination with shear", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GlassCombination> combinations = new List<GlassCombination>();
            List <GH_ObjectWrapper> listCombInput = new List<GH_ObjectWrapper>();

            if (!DA.GetDataList(0, listCombInput)) return;
            // A single item of the wrong type rejects the whole list instead of being skipped.
            for (int i = 0; i < listCombInput.Count; i++)
            {
                var comb = listCombInput[i].Value as GlassCombination;
                if (comb == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong type for combination {i + 1}.");
                    return;
                }
                // Clone the comb to avoid modifying the original, keeping its Guid
                var newComb = comb.Clone() as GlassCombination;
                newComb.Guid = comb.Guid;
                combinations.Add(newComb);
            }
            GH_ObjectWrapper stratWrapper = new GH_ObjectWrapper();

            if (!DA.GetData(1, ref stratWrapper)) return;
            var stratigraphy = stratWrapper.Value as GlassPlateProperty;
            if (stratigraphy == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong type for Stratigraphy.");
                return;
            }

            List<Galreren.Model.Loads.Load> loads = new List<Galreren.Model.Loads.Load>();
            List<GH_ObjectWrapper> loadsInput = new List<GH_ObjectWrapper>();
            if (!DA.GetDataList(2, loadsInput)) return;
            // Loads are kept as given, not cloned; they are only read to find load cases and
            // durations.
            for (int i = 0; i < loadsInput.Count; i++)
            {
                var load = loadsInput[i].Value as Galreren.Model.Loads.Load;
                if (load == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong type for load {i + 1}.");
                    return;
                }
                loads.Add(load);
            }

            GH_ObjectWrapper tempWrapper = new GH_ObjectWrapper();
            if (!DA.GetData(3, ref tempWrapper)) return;
            var referenceTemperatures = tempWrapper.Value as GlassHopper.Definitions.ReferenceTemperatures;            
            if (referenceTemperatures == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong type for reference temperatures.");
                return;
            }

            // Taken from the same index array that GetInterlayersMaterials walks, so this count
            // equals the length of materials, which AddShearModules indexes by.
            int countInterlayers = stratigraphy.IndicesInterlayers.Length;
            InterlayerMaterial[] materials;
            int wrongMaterial = -1;
            if (!GetInterlayersMaterials(stratigraphy, out materials, out wrongMaterial))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong material for interlayer at layer {wrongMaterial}.");
                return;
            }

            // Combinations are changed in place. If a later one fails, earlier copies already
            // carry overrides, but nothing is output.
            foreach (var comb in combinations)
            {
                string errorMessage;
                if (!SetShearOverrides(loads, referenceTemperatures, countInterlayers, materials, comb, out errorMessage))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errorMessage);
                    return;
                }
            }
            DA.SetDataList(0, combinations.Select(c => new GH_ObjectWrapper(c)).ToList());
        }

        public static void AddShearModules(int countInterlayers, InterlayerMaterial[] materials ,GlassCombination comb, double duration, double temperature)
        {            
            // One value per interlayer, in stratigraphy order. materials must hold at least
            // countInterlayers entries.
            double[] shearModules = new double[countInterlayers];
            for(int l = 0; l < countInterlayers; l++)
            {
                double interlayerTemperature = temperature; // each interlayer clamps it to its own tables
                double shearModule = materials[l].GetShearModule(duration, ref interlayerTemperature);
                // Floors each modulus at the shared minimum, so a material that returns a lower
                // value still yields at least that minimum.
                shearModules[l] = Math.Max(LoadCombinationComponent.MinimumInterlayerShear, shearModule);
            }
            // Replaces any earlier override array on the combination.
            comb.InterlayersShearModulesOverride=shearModules;
        }
        public static bool GetInterlayersMaterials(GlassPlateProperty stratigraphy, out InterlayerMaterial[] materials, out int wrongMaterial)
        {
            // Indices point into the layer list, and the material of each indexed layer must be an
            // InterlayerMaterial.
            int[] interlayerIndices = stratigraphy.IndicesInterlayers;
            wrongMaterial = -1;
            materials = new InterlayerMaterial[interlayerIndices.Length];
            for (int i = 0; i < interlayerIndices.Length; i++)
            {
                var material = stratigraphy[interlayerIndices[i]].LayerMaterial as InterlayerMaterial;
                if (material == null)
                {
                    // Reported 1-based: a bad material at layer index 2 is reported as layer 3.
                    // The method stops at the first bad layer and leaves the later entries of
                    // materials null.
                    wrongMaterial = interlayerIndices[i] + 1;
                    return false;
                }
                materials[i] = material;
            }
            return true;
        }
        public static List<Load> GetCombinationLoads(List<Galreren.Model.Loads.Load> loads, GlassCombination comb)
        {
            // Zero-coefficient entries are skipped. Each remaining case is matched by name to the
            // first load with that load case name, and an unmatched one becomes null. For example,
            // coefficients G:1.3, Q:0, W:1.5 with loads for only G and Q give [loadG, null].
            return comb.Coefficients
                .Where(c => c.Coefficient != 0)
                .Select(c => loads
                .FirstOrDefault(l => l.LoadCase.Name == c.LoadCase.Name))
                .ToList();
        }
        public static double GetTemperature(GlassHopper.Definitions.ReferenceTemperatures referenceTemperatures, GlassCombination comb)
        {
            double referenceTemperature;

            var seasonType = comb.SeasonType;
            // Any season other than Summer or Winter uses the no-season temperature.
            if (seasonType == SeasonsTypes.Summer)
                referenceTemperature = referenceTemperatures.SummerTemperature;
            else if (seasonType == SeasonsTypes.Winter)
                referenceTemperature = referenceTemperatures.WinterTemperature;
            else
                referenceTemperature = referenceTemperatures.NoSeasonTemperature;

            return referenceTemperature;
        }
        public static bool SetShearOverrides(List<Galreren.Model.Loads.Load> loads, GlassHopper.Definitions.ReferenceTemperatures referenceTemperatures, int countInterlayers, InterlayerMaterial[] materials, GlassCombination combination, out string errorMessage)
        {
            errorMessage = "";

            // Null entries mark cases with no matching load, and one is enough to reject the
            // combination.
            var combLoads = GetCombinationLoads(loads, combination);
            if (combLoads.Any(l => l == null))
            {
                errorMessage = "One or more load cases in combination are missing in the loads.";
                return false;
            }

            // The shortest duration among the used loads governs, and with no used loads the
            // default of 3 applies. For example, durations 600 and 1 give 1, which the next line
            // raises to 3.
            double loadDuration = combLoads.Select(l => l.LoadCase.LoadDuration).DefaultIfEmpty(3).Min();
            if (loadDuration < 3) loadDuration = 3; //se la durata del carico è inferiore a tre sec la durata del carico vento viene fissata a 3 sec come da istruzioni CNR DT 210 2013 al paragrafo 4.3.3.4
            double temperature = GetTemperature(referenceTemperatures, combination);
            AddShearModules(countInterlayers, materials, combination, loadDuration, temperature);
            // Reached only after the override array has been written to the combination.
            return true;
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => GlassHopper.Resources.Resources.ShearCombinaionIcon;
        public override Guid ComponentGuid => new Guid("4ab60fba-5c63-4605-919a-4acb1864b2c6");
    }
}
