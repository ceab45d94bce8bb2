/*
 * Offers an integer input whose named values list interlayer materials downloaded from a web API,
 * and outputs the selected material. When added to a document, it registers a callback with the
 * authentication base and invokes the callbacks at once, and the callback starts GetMaterials
 * without awaiting it. GetMaterials deserializes the catalogue, replaces _materials only when the
 * contents differ, and rebuilds the named values. Write and Read keep _materials in the saved file
 * as JSON, so a reopened file can resolve its selection before the server answers.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using GlassHopper.Resources;
using Newtonsoft.Json;
using Galreren.Model.Materials;
using Rhino.FileIO;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using GlassHopper.Converter;
using static GlassHopper.Components.AuthComponentBase;
using GlassHopper.Helpers;

namespace GlassHopper.Components
{
    public class InterlayerCatalogueComponent : GH_Component
    {
        /// <summary>
        /// Static, so every instance shares the last downloaded array.
        /// </summary>
        private static InterlayerMaterial[] _materialsFromServer = [];
        private InterlayerMaterial[] _materials = [];
        /// <summary>
        /// Kept so RemovedFromDocument can unregister the same delegate instance that was
        /// registered.
        /// </summary>
        private OnAuthCallback _getMaterialsCallback;

        public InterlayerCatalogueComponent()
          : base("Interlayer Catalogue", "I", "Creates an interlayer material from catalogue", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.MATERIAL])
        {
        }

        public async Task GetMaterials()
        {
            try
            {
                string url = GlassHopperLoader.AppsApiPath + "materials/interlayers?includeLoadModules=true";

                var response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, url, true, true);
                int responseStatus = (int)response.StatusCode;
                string responseBody = await response.Content.ReadAsStringAsync();

                // On an error reply the body is shown as the component message and _materials
                // stays as it was.
                if (responseStatus < 200 || responseStatus > 299)
                {
                    Message = responseBody;
                    return;
                }

                var settings = new JsonSerializerSettings();
                settings.Converters.Add(new InterlayerMaterialFromDBComverter());
                _materialsFromServer = JsonConvert.DeserializeObject<InterlayerMaterial[]>(responseBody, settings);

                // Compared element by element; expiring only on a change avoids a recompute for
                // every identical download.
                if (!_materialsFromServer.SequenceEqual(_materials))
                {
                    _materials = _materialsFromServer;
                    ExpireSolution(true);
                }

                RegenParamMaterialList();
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Every expiry rebuilds the named values first, so the picker always matches _materials.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            RegenParamMaterialList();
            base.ExpireSolution(recompute);
        }

        /// <summary>
        /// Requires loaded materials.
        /// </summary>
        private void RegenParamMaterialList()
        {
            Grasshopper.Kernel.Parameters.Param_Integer paramMaterial = Params.Input[0] as Grasshopper.Kernel.Parameters.Param_Integer;
            paramMaterial.ClearNamedValues();
            // The value stored is the array position, so if the server reorders the catalogue, a
            // saved integer selects a different material.
            for (int i = 0; i < _materials.Length; i++)
            {
                paramMaterial.AddNamedValue(_materials[i].Name, i);
            }
            // Tells the canvas that the parameter changed so the new names are shown.
            Params.OnParametersChanged();
        }

        public override void AddedToDocument(GH_Document document)
        {
            _getMaterialsCallback = () =>
                _ = GetMaterials(); // Discard the async call
            RegisterCallback(_getMaterialsCallback);
            // Invoke callbacks in case they are already authenticated.
            InvokeCallbacks();
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            UnregisterCallback(_getMaterialsCallback);
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default 0 selects the first material once any are loaded.
            pManager.AddIntegerParameter("Material", "M", "Select catalogue material", GH_ParamAccess.item, 0);
            RegenParamMaterialList();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("InterlayerMaterial", "I", "Interlayer Material instance", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int index = 0;
            if (!DA.GetData(0, ref index))
                return;
            // An index outside the range, including any index when the list is empty, gives a
            // warning and no output.
            if (index >= 0 && index < _materials.Length)
            {
                DA.SetData(0, new GH_ObjectWrapper(_materials[index]));
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The requested material was not found. Check Authentication.");
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The whole catalogue is stored, not just the selected material.
            string serializedMaterials = JsonConvert.SerializeObject(_materials);
            writer.SetString("InterlayersMaterial", serializedMaterials);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string serializedMaterials = "";
            if (reader.TryGetString("InterlayersMaterial", ref serializedMaterials))
            {
                _materials = JsonConvert.DeserializeObject<InterlayerMaterial[]>(serializedMaterials);
            }
            else
            {
                // A file saved without this key leaves the list empty until the server replies.
                _materials = [];
            }

            return base.Read(reader);
        }

        public override GH_Exposure Exposure { get => GH_Exposure.tertiary; }

        protected override Bitmap Icon => Resources.Resources.InterlayerMaterialIcon;

        public override Guid ComponentGuid => new Guid("fb0e9fd0-f255-4560-8cb5-f80de80e295f");
    }
}
