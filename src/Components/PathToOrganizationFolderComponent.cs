/*
 * Resolves a slash- or backslash-separated path against the current user's organization folder
 * tree over HTTP and outputs a reference to the folder it names. TryUpdateFolderAsync first lists
 * the top-level folders, then matches one path segment per level, fetching the children of each
 * matched folder before matching the next segment. _inputPath is set in SolveInstance; _folder
 * holds the result, feeds the output, and is saved to and restored from the document as JSON. A
 * callback registered with AuthComponentBase while the component is on the canvas reruns the
 * lookup through GetFolder, which expires the solution only when the resolved folder changed.
 */
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Helpers;
using GlassHopper.Parameters;
using GlassHopper.Resources;
using GlassHopper.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace GlassHopper.Components
{
    public class PathToOrganizationFolderComponent : GH_Component
    {
        private string _inputPath;
        private OrganizationFolderReference _folder;
        private AuthComponentBase.OnAuthCallback _getFolderCallback;

        /// <summary>
        /// Blocks on a thread-pool task so the async lookup can run from a synchronous callback,
        /// and forces a recompute only when TryUpdateFolderAsync reports that _folder changed.
        /// </summary>
        private void GetFolder()
        {
            if (Task.Run(() => TryUpdateFolderAsync()).GetAwaiter().GetResult())
                ExpireSolution(true);
        }

        public PathToOrganizationFolderComponent() : base("Path To Organization Folder", "PTF", "Returns the folder specified by the path given as input, searching it in the current user's organization workspace", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
        }

        public override void AddedToDocument(GH_Document document)
        {
            // The callback reuses whatever _inputPath the last solve stored, and clears earlier
            // runtime messages first so old errors do not stay next to a new result.
            _getFolderCallback = () =>
            {
                ClearRuntimeMessages();
                GetFolder();
            };

            // The delegate is kept in a field because RemovedFromDocument must pass this same
            // instance to UnregisterCallback.
            AuthComponentBase.RegisterCallback(_getFolderCallback);
            AuthComponentBase.InvokeCallbacks();

            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            AuthComponentBase.UnregisterCallback(_getFolderCallback);

            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "FP", "Path of the organization's folder", GH_ParamAccess.item);
            // With no path supplied, _inputPath becomes null and the lookup ends with _folder
            // cleared.
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_OrganizationFolderReference(), "Folder", "F", "Organization folder reference", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.GetData(0, ref _inputPath))
                _inputPath = null;

            // On failed authentication, _folder is cleared and no output is set for this solve.
            if (!AuthComponentBase.TryAuthenticate())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                _folder = null;
                return;
            }

            // More than one incoming item is rejected without touching _folder.
            if (Params.Input[0].VolatileDataCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one item is allowed as input.");
                return;
            }

            // The returned change flag is ignored here because the current _folder is written to
            // the output directly below.
            Task.Run(() => TryUpdateFolderAsync()).GetAwaiter().GetResult();

            // A missing folder still produces an empty reference instead of leaving the output
            // without data.
            if (_folder is null)
                DA.SetData(0, new GH_OrganizationFolderReference());
            else
                DA.SetData(0, new GH_OrganizationFolderReference(_folder));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // A null _folder serializes to the JSON literal null, which Read turns back into null.
            string json = JsonConvert.SerializeObject(_folder);
            writer.SetString("OrganizationFolder", json);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string json = "";
            if (reader.TryGetString("OrganizationFolder", ref json))
                _folder = JsonConvert.DeserializeObject<OrganizationFolderReference>(json);
            else
                _folder = null;

            return base.Read(reader);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Resources.Resources.SelectWebFolderIcon;

        public override Guid ComponentGuid => new Guid("e563f50b-c14c-40ef-a64e-789e00e03858");

        /// <summary>
        /// Returns true only when _folder ends up different from before. HTTP errors, exceptions
        /// and unmatched paths clear _folder, and they return true only if a folder had been set.
        /// </summary>
        private async Task<bool> TryUpdateFolderAsync()
        {
            try
            {
                var response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, $"{GlassHopperLoader.AppsApiPath}organization/{AuthComponentBase.GetUserOrganizationId()}/folders", true, true);
                if (!response.IsSuccessStatusCode)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error: {response.StatusCode}");
                    if (_folder != null)
                    {
                        _folder = null;
                        return true;
                    }
                    return false;
                }

                // A blank path leaves nothing to resolve, so _folder is cleared.
                if (string.IsNullOrWhiteSpace(_inputPath))
                {
                    _folder = null;
                    return false;
                }

                // Empty segments are dropped. For example, "/A//B/" gives ["A","B"]. A path with
                // no '/' but with backslashes, such as "A\B", is split again on '\' into
                // ["A","B"]. A path that mixes both separators is split only on '/'.
                string[] path = _inputPath.Split('/').Where(str => !string.IsNullOrWhiteSpace(str)).ToArray();
                if (path.Length == 1 && path[0].Contains('\\'))
                    path = _inputPath.Split('\\').Where(str => !string.IsNullOrWhiteSpace(str)).ToArray();
                // Folders are reduced to id/name references, and only the name is used for
                // matching.
                var children = JsonConvert.DeserializeObject<OrganizationFolderDto[]>(await response.Content.ReadAsStringAsync()).Select(f => new OrganizationFolderReference(f.Id, f.Name)).ToArray();

                OrganizationFolderReference destinationFolder = null;
                for (int i = 0; i < path.Length; i++)
                {
                    // Names are compared exactly and case-sensitively. If siblings share a name,
                    // the first one listed is taken.
                    destinationFolder = children.FirstOrDefault(f => f.Name == path[i]);
                    if (destinationFolder == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No folder matches the input path");
                        if (_folder != null)
                        {
                            _folder = null;
                            return true;
                        }
                        return false;
                    }
                    // Children are fetched only for segments before the last. A three-segment path
                    // therefore makes three requests in all: the top-level list plus one for each
                    // of the first two matched folders.
                    if (i < path.Length - 1)
                    {
                        string addr = $"{GlassHopperLoader.AppsApiPath}organization/{AuthComponentBase.GetUserOrganizationId()}/folders/{destinationFolder.FolderId}";
                        response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, addr, true, true);
                        if (!response.IsSuccessStatusCode)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error: {response.StatusCode}");
                            if (_folder != null)
                            {
                                _folder = null;
                                return true;
                            }
                            return false;
                        }

                        children = JsonConvert.DeserializeObject<OrganizationFolderDto[]>(await response.Content.ReadAsStringAsync()).Select(f => new OrganizationFolderReference(f.Id, f.Name)).ToArray();
                    }
                }

                // If the path had no segments, for example "///", destinationFolder stays null and
                // _folder is set to null here.
                if (_folder == null || !(_folder == destinationFolder))
                {
                    _folder = destinationFolder;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse failure, is reported and the previous
                // folder is discarded.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
                if (_folder != null)
                {
                    _folder = null;
                    return true;
                }
            }

            return false;
        }
    }
}
