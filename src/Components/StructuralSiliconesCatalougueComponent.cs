/*
 * Offers a catalogue of silicone materials fetched from the application server and returns the
 * elastic modulus of the one picked by index. Adding the component to a document registers a fetch
 * callback with AuthComponentBase and invokes the callbacks. A successful fetch stores the list,
 * and ExpireSolution rebuilds the input's named values from it before recomputing. The list is
 * also written into and read from the saved file, so a reopened definition keeps its choices
 * without a new fetch. Removing the component unregisters the callback.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GlassHopper.Helpers;
using GlassHopper.Resources;
using Galreren.Model.Materials;
using Newtonsoft.Json;

namespace GlassHopper.Components
{
    public class StructuralSiliconesCatalougueComponent : GH_Component
    {
        /// <summary>
        /// Kept in a field so that the same delegate instance can be passed to UnregisterCallback
        /// on removal.
        /// </summary>
        private AuthComponentBase.OnAuthCallback _getSiliconeMaterialsCallback;

        private SiliconeMaterial[] _siliconeMaterials = Array.Empty<SiliconeMaterial>();

        /// <summary>
        /// This field is static and shared by all instances. Each fetch overwrites it before
        /// comparing it with the instance list.
        /// </summary>
        private static SiliconeMaterial[] _siliconeMaterialsFromServer = Array.Empty<SiliconeMaterial>();

        public StructuralSiliconesCatalougueComponent() : base("Silicone Materials Catalogue", "SM", "Returns an elasticity module of the selected silicone material from catalogue", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.RESTRAINS])
        {
        }

        public async Task GetSiliconeMaterials()
        {
            try
            {
                // Prepare the request
                var action = "api/materials/silicones";
                // The response body is read before the status check, so an error body can be shown
                // as the component message.
                HttpResponseMessage response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, action, true, true);
                int responseStatus = (int)response.StatusCode;
                var responseData = await response.Content.ReadAsStringAsync();

                // Handle response
                if (responseStatus < 200 || responseStatus > 299)
                {
                    Message = responseData;
                    return;
                }

                var serializerSettings = new JsonSerializerSettings();
                serializerSettings.Converters.Add(new Converter.InterlayerMaterialFromDBComverter());
                // The settings carrying the added converter are used only for the server response.
                _siliconeMaterialsFromServer = JsonConvert.DeserializeObject<SiliconeMaterial[]>(responseData, serializerSettings);

                if (!_siliconeMaterialsFromServer.SequenceEqual(_siliconeMaterials))
                {
                    _siliconeMaterials = _siliconeMaterialsFromServer;
                }

                // The solution is expired even when the list is unchanged, which refreshes the
                // named values and reruns the solve.
                ExpireSolution(true);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + e.Message);
            }
        }

        public override void ExpireSolution(bool recompute)
        {
            // Named values on the integer input are rebuilt from the current list on every expiry,
            // so index i appears under the name of material i.
            Param_Integer paramMaterial = Params.Input[0] as Param_Integer;
            paramMaterial.ClearNamedValues();
            for (int i = 0; i < _siliconeMaterials.Length; i++)
                paramMaterial.AddNamedValue(_siliconeMaterials[i].Name, i);
            Params.OnParametersChanged();
            base.ExpireSolution(recompute);
        }

        public override void AddedToDocument(GH_Document document)
        {
            // GetSiliconeMaterials is started without being awaited. Its errors surface through
            // its own catch as runtime messages.
            _getSiliconeMaterialsCallback = () => { GetSiliconeMaterials(); };
            AuthComponentBase.RegisterCallback(_getSiliconeMaterialsCallback);
            // Invoking the callbacks here runs the fetch as soon as the component is placed.
            AuthComponentBase.InvokeCallbacks();

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            AuthComponentBase.UnregisterCallback(_getSiliconeMaterialsCallback);

            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Silicone Material", "SM", "Select catalogue silicone material", GH_ParamAccess.item, 0);
            Param_Integer paramMaterial = pManager[0] as Param_Integer;
            paramMaterial.ClearNamedValues();
            for (int i = 0; i < _siliconeMaterials.Length; i++)
                paramMaterial.AddNamedValue(_siliconeMaterials[i].Name, i);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Elastic Modulus E", "E", "Elastic modulus of the selected silicone material [MPa]", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int index = 0;

            if (!DA.GetData(0, ref index))
            {
                return;
            }

            // With an empty list, such as before any fetch or after reading a file without the
            // key, every index falls to the warning.
            if (index >= 0 && index < _siliconeMaterials.Length)
            {
                DA.SetData(0, _siliconeMaterials[index].E);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The requested silicone material was not found. Make sure to be authenticated.");
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            // The whole list is stored under SiliconeMaterials so it survives save and reload.
            var serialized = JsonConvert.SerializeObject(_siliconeMaterials);
            writer.SetString("SiliconeMaterials", serialized);

            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            var serialized = "";
            if (reader.TryGetString("SiliconeMaterials", ref serialized))
            {
                _siliconeMaterials = JsonConvert.DeserializeObject<SiliconeMaterial[]>(serialized);
            }
            else
            {
                // A missing key clears the list rather than keeping the one already held.
                _siliconeMaterials = Array.Empty<SiliconeMaterial>();
            }

            return base.Read(reader);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return GlassHopper.Resources.Resources.InterlayerMaterialIcon; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("634684bc-85bb-4f05-b7fb-bb75534c133c"); }
        }
    }
}
