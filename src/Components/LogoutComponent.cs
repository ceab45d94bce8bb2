/*
 * Adds a one-button Grasshopper component that signs the user out and outputs whether no account
 * is authenticated. Pressing the button sets a flag and expires the component. The next solve sees
 * the flag and runs the clear calls on AuthComponentBase and SecureStorage. It then schedules a
 * later solution that expires the organization-folder, folder-path and auth components so they
 * recompute after logout. A static field binds the component to the first document that solves it,
 * and instances in any other document report an error until that binding is released.
 */
using System.Linq;
using Grasshopper.Kernel;
using GlassHopper.Attributes;
using Grasshopper;
using System;
using System.Drawing;
using GH_IO.Serialization;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Grasshopper.Kernel.Attributes;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using GlassHopper.Resources;
using Microsoft.IdentityModel.JsonWebTokens;
using GlassHopper.Helpers;
using Settings = GlassHopper.Properties.Settings;



namespace GlassHopper.Components
{
    public class LogoutComponent : GH_Component
    {
        /// <summary>
        /// Set only by the button handler and reset by the next SolveInstance, so a recompute
        /// triggered any other way does not log out again.
        /// </summary>
        protected bool _run;
        /// <summary>
        /// Static, so it is shared by every LogoutComponent in the process. The first document to
        /// solve claims it and keeps it until a LogoutComponent is removed from that document.
        /// </summary>
        private static GH_Document _lockedDocument;

        public LogoutComponent() : base("Logout", "L", "Perform logout action", Settings.GLASSHOPPER_NAME, GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STARTUP])
        {
            // Keeps the position and height of the current bounds but sets the width to 200.
            Attributes.Bounds = new System.Drawing.RectangleF(Attributes.Bounds.X, Attributes.Bounds.Y, 200F, Attributes.Bounds.Height);
        }

        public override void CreateAttributes()
        {
            // The button handler does not log out itself. It sets _run and calls
            // ExpireSolution(true), so the work happens inside the next SolveInstance.
            m_attributes = new ComponentOneButtonAttributes(this, "Logout");
            (m_attributes as ComponentOneButtonAttributes).ButtonPressed += () =>
            {
                _run = true; ExpireSolution(true);
            };
        }

        /// <summary>
        /// No inputs are registered, so the component is driven only by its button.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Holds "True" or "False" from bool.ToString(), where "True" means AuthComponentBase
            // reports no authenticated account.
            pManager.AddTextParameter("Result", "R", "Logout Result", GH_ParamAccess.item);
        }

        /// <summary>
        /// Only warns: two or more LogoutComponent objects in the document add a warning, but the
        /// solve still continues.
        /// </summary>
        private void CheckInstanceCount(GH_Document document)
        {
            if (document.Objects.OfType<LogoutComponent>().Count() > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Warning: More than one instance of this component exists in this document. Only one instance is recommended to avoid unexpected behavior.");
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Checking on insertion as well as on every solve lets a newly placed copy show the
            // warning straight away.
            CheckInstanceCount(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            // Releases the static binding when a component leaves the bound document, letting
            // another document's instance run. Removals from other documents leave it in place.
            if (_lockedDocument == document)
            {
                _lockedDocument = null;
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // OnPingDocument gives null when the component is not in a document, and then nothing
            // is output.
            GH_Document document = OnPingDocument();
            if (document == null)
            {
                return;
            }

            // The first solve claims the binding. A solve from any other document stops here with
            // an error before any auth state is touched.
            if (_lockedDocument == null)
            {
                _lockedDocument = document;
            }
            else if (_lockedDocument != document)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component cannot run because another document already contains an active GlassHopper instance. Close that document before running this one.");
                return;
            }

            CheckInstanceCount(document);

            // Set State Output
            DA.SetData(0, (!AuthComponentBase.IsAuthenticated()).ToString());

            if (_run)
            {
                // Cleared before the try, so a logout that throws is not repeated on later solves.
                _run = false;
                Message = "";
                try
                {
                    // If any step throws, the remaining clears and the scheduled refresh are
                    // skipped and the catch reports the error.
                    AuthComponentBase.ClearGalrerenAuthData();
                    AuthComponentBase.ClearGoogleAuthData();
                    SecureStorage.Clear();

                    AuthComponentBase.ClearAuthAccount();

                    // ScheduleSolution runs the callback before a new solution about 1 ms after
                    // the current one ends. ExpireSolution(false) only marks each component, and
                    // that scheduled solution recomputes them.
                    _lockedDocument.ScheduleSolution(1, doc =>
                    {
                        foreach (var comp in doc.Objects.OfType<OrganizationFoldersComponent>())
                        {
                            comp.ExpireSolution(false);
                        }

                        foreach (var comp in doc.Objects.OfType<PathToOrganizationFolderComponent>())
                        {
                            comp.ExpireSolution(false);
                        }

                        // OfType<AuthComponentBase> matches every subclass, so all auth components
                        // in the document are expired.
                        foreach (var comp in doc.Objects.OfType<AuthComponentBase>())
                        {
                            comp.ExpireSolution(false);
                        }
                    });

                    Message = "Logged Out";
                }

                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error: " + ex.Message);
                    // Short status shown on the component; the runtime message carries the
                    // exception text.
                    Message = "Operation Failer";
                }

                // Overwrites the earlier output so Result shows the state after the clears within
                // the same solve.
                DA.SetData(0, (!AuthComponentBase.IsAuthenticated()).ToString());
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.LogoutIcon;
        /// <summary>
        /// Grasshopper matches saved components to this class by this identifier, so changing it
        /// stops existing files from loading this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("34406f67-9c05-4d87-8620-a56918a08703");
    }
}
