/*
 * Lists every folder in the signed-in user's organization through a component with no inputs and
 * two parallel list outputs: folder references and slash-joined paths. SolveInstance checks
 * authentication, then waits on a recursive walk. The walk fetches the top-level folders and, for
 * each one, its subfolders, filling both lists in the same depth-first order. While the component
 * is in a document it registers a callback with the auth component. Whenever that callback fires,
 * the solution is expired and recomputed.
 */
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Helpers;
using GlassHopper.Parameters;
using GlassHopper.Types;
using Grasshopper.Kernel;
using Newtonsoft.Json;

namespace GlassHopper.Components
{
    public class OrganizationFoldersComponent : GH_Component
    {
        /// <summary>
        /// These hold the last paths and folders that were read in full. They persist across
        /// solves, so after a failed read the previous results still reach the outputs.
        /// </summary>
        private List<string> _paths = new List<string>();
        private List<OrganizationFolderReference> _folders = new List<OrganizationFolderReference>();
        /// <summary>
        /// The delegate is kept in a field so the same instance passed to RegisterCallback can be
        /// passed to UnregisterCallback on removal.
        /// </summary>
        private AuthComponentBase.OnAuthCallback _getFoldersCallback;

        public OrganizationFoldersComponent() : base("Organization Folders", "OF", "Lists the folders of the current user's organization workspace, with their paths", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
        }

        public override void AddedToDocument(GH_Document document)
        {
            _getFoldersCallback = () => ExpireSolution(true);
            AuthComponentBase.RegisterCallback(_getFoldersCallback);
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            AuthComponentBase.UnregisterCallback(_getFoldersCallback);
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_OrganizationFolderReference(), "Folders", "F", "Organization folder references", GH_ParamAccess.list);
            pManager.AddTextParameter("Paths", "P", "Folder paths, as Path To Organization Folder reads them", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // When authentication fails, both cached lists are cleared and the method returns
            // before setting any output, so both outputs stay empty.
            if (!AuthComponentBase.TryAuthenticate())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                _paths.Clear();
                _folders.Clear();
                return;
            }

            try
            {
                var paths = new List<string>();
                var folders = new List<OrganizationFolderReference>();
                // Task.Run runs the async walk on the thread pool while the solve thread blocks
                // for its result. The root call starts with an empty parent path.
                string error = Task.Run(() => ReadFoldersAsync($"{GlassHopperLoader.AppsApiPath}organization/{AuthComponentBase.GetUserOrganizationId()}/folders", "", paths, folders)).GetAwaiter().GetResult();
                if (error != null)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                else
                {
                    // The cached lists are replaced only when the whole walk finishes without an
                    // error, so a half-read tree is never output.
                    _paths = paths;
                    _folders = folders;
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
            }

            DA.SetDataList(0, _folders.Select(f => new GH_OrganizationFolderReference(f)));
            DA.SetDataList(1, _paths);
        }

        /// <summary>
        /// The walk is depth-first and pre-order: each folder is added before its subfolders are
        /// fetched. With top-level folder A containing B, the lists end as A, A/B. The first
        /// non-null error from any depth stops the walk and is passed up unchanged. Null means
        /// every level succeeded.
        /// </summary>
        private async Task<string> ReadFoldersAsync(string address, string parentPath, List<string> paths, List<OrganizationFolderReference> folders)
        {
            var response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, address, true, true);
            if (!response.IsSuccessStatusCode)
                return $"Error: {response.StatusCode}";

            foreach (var folder in JsonConvert.DeserializeObject<OrganizationFolderDto[]>(await response.Content.ReadAsStringAsync()))
            {
                paths.Add(parentPath + folder.Name);
                folders.Add(new OrganizationFolderReference(folder.Id, folder.Name));
                string error = await ReadFoldersAsync($"{GlassHopperLoader.AppsApiPath}organization/{AuthComponentBase.GetUserOrganizationId()}/folders/{folder.Id}", parentPath + folder.Name + "/", paths, folders);
                if (error != null)
                    return error;
            }
            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Resources.Resources.WebFolderIcon;

        public override Guid ComponentGuid => new Guid("fbb14664-3d10-40ff-87b0-2512bbf14dbd");
    }
}
