/*
 * Creates or updates a glass job on the apps API from a name, an optional description and an
 * optional folder reference, and outputs a wrapper around the job reference. SolveInstance reads
 * the inputs and fires _makeGlassJobCallback, whose background task picks the job id for the
 * user's organization, asks the server whether that job exists for it, then posts a new job or
 * puts updated data. runLock, isRunning and runAgain allow one task at a time and queue one rerun.
 * AddedToDocument registers an auth callback and RemovedFromDocument removes it, while Write and
 * Read save the id and organization-to-job map.
 */
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Helpers;
using GlassHopper.Parameters;
using GlassHopper.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace GlassHopper.Components
{
    public class GlassJobComponent : GH_Component
    {
        #region Fields

        #region Inputs
        private string _jobName;
        private string _jobDescription;
        private OrganizationFolderReference _organizationFolderReference;
        #endregion

        #region Outputs
        /// <summary>
        /// The same instance is wrapped in _jobReferenceWrapper, so JobId changes made later show
        /// through the wrapper already sent downstream.
        /// </summary>
        private readonly GlassJobReference _jobReference;
        private readonly GH_ObjectWrapper _jobReferenceWrapper;
        #endregion

        /// <summary>
        /// Maps a user organization id to the job id created for it; MakeGlassJob fills it and Read
        /// restores it, so switching organization switches job.
        /// </summary>
        private Dictionary<Guid, Guid> _jobReferences;
        /// <summary>
        /// Set by each background run from IsGlassJobAlreadyPresent; it only chooses between
        /// creating and updating.
        /// </summary>
        private bool _jobAlreadyPresent;
        private AuthComponentBase.OnAuthCallback _makeGlassJobCallback;
        private AuthComponentBase.OnAuthCallback _solveCallback;
        /// <summary>
        /// isRunning marks a background run in progress and runAgain records that the callback
        /// fired during it; both are read and changed only under runLock.
        /// </summary>
        private bool isRunning = false;
        private bool runAgain = false;
        private readonly object runLock = new object();
        #endregion

        #region Constructor
        public GlassJobComponent()
            : base("Glass Job", "G", "Creates a glass job an save it in https://apps.galreren.it/", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
            _jobName = string.Empty;
            _jobDescription = string.Empty;
            _organizationFolderReference = null;
            // Starts with a fresh id; Read, AddedToDocument and the callback may replace it before
            // any request is sent.
            _jobReference = new GlassJobReference { JobId = Guid.NewGuid() };
            _jobReferences = new Dictionary<Guid, Guid>();
            _jobReferenceWrapper = new GH_ObjectWrapper(_jobReference);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Posts a create request under the current JobId and on success records that id for the
        /// current organization in _jobReferences; other failures become an error message joined
        /// from the server's error list.
        /// </summary>
        public async Task MakeGlassJob()
        {
            try
            {
                // FolderId stays null when no folder input is given.
                var data = new CreateJobRequest
                {
                    Id = _jobReference.JobId,
                    OrganizationId = AuthComponentBase.GetUserOrganizationId(),
                    Name = _jobName,
                    Description = _jobDescription,
                    FolderId = _organizationFolderReference?.FolderId
                };

                string jsonBody = System.Text.Json.JsonSerializer.Serialize(data);
                HttpResponseMessage response = await HttpClientFactory.PostAsync(GlassHopperLoader.AppsApiServerUri,
                    GlassHopperLoader.AppsApiPath + "GlassChecker/jobs", jsonBody, true, true, 100);
                // A BadRequest response is handled like success: the id is stored for the
                // organization and no error message is added.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.BadRequest)
                {
                    _jobReferences[AuthComponentBase.GetUserOrganizationId()] = _jobReference.JobId;
                    return;
                }

                string json = await response.Content.ReadAsStringAsync();
                List<ErrorInRequest> errors = System.Text.Json.JsonSerializer.Deserialize<List<ErrorInRequest>>(json);

                string message = string.Join("; ", errors.Select(e => e.Message).ToArray());
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Unable to make Glass Job, error {response.StatusCode}, message: {message}");
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the GET succeeds and the job's organizationId equals the current
        /// user's organization; a 404, any other status, a missing or unparsable organizationId, or
        /// an exception all give false.
        /// </summary>
        public async Task<bool> IsGlassJobAlreadyPresent()
        {
            try
            {
                string requestUri = $"{GlassHopperLoader.AppsApiPath}GlassChecker/jobs/{_jobReference.JobId}";

                HttpResponseMessage response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, requestUri, true, true);
                HttpStatusCode responseStatusCode = response.StatusCode;
                string json = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    using (JsonDocument document = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        if (document.RootElement.TryGetProperty("organizationId", out var property))
                        {
                            if (Guid.TryParse(property.GetString(), out var jobOrganizationId))
                            {
                                Guid userOrganizationId = AuthComponentBase.GetUserOrganizationId();

                                if (jobOrganizationId == userOrganizationId)
                                    return true;

                                // The id exists under another organization, so a fresh id is taken
                                // here and the caller then creates a new job under it.
                                _jobReference.JobId = Guid.NewGuid();
                                return false;
                            }

                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Organization reference invalid format.");
                            return false;
                        }

                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Organization reference not provided.");
                        return false;
                    }
                }
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    await response.Content.ReadAsStringAsync();
                    return false;
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Unable to check if glass model reference is already present, error {response.StatusCode}.");
                return false;
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends name, description and folder to the job at the current JobId; the callback calls
        /// it only after IsGlassJobAlreadyPresent returned true.
        /// </summary>
        public async Task UpdateJobData()
        {
            try
            {
                var updateData = new UpdateJobRequestDto
                {
                    Name = _jobName,
                    Description = _jobDescription,
                    FolderId = _organizationFolderReference?.FolderId
                };

                // Unlike the create request, the update never sends a null folder: a missing
                // folder input is sent as Guid.Empty.
                if (!updateData.FolderId.HasValue)
                    updateData.FolderId = Guid.Empty;

                string json = System.Text.Json.JsonSerializer.Serialize(updateData);
                HttpResponseMessage response = await HttpClientFactory.PutAsync(GlassHopperLoader.AppsApiServerUri,
                    $"{GlassHopperLoader.AppsApiPath}GlassChecker/jobs/{_jobReference.JobId}", json, true, false);

                HttpStatusCode responseStatusCode = response.StatusCode;
                string responseContentString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Unable to update glass model data, error '{response.StatusCode}'.");
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception on update glass model data: " + ex.Message);
            }
        }


        public override void AddedToDocument(GH_Document document)
        {

            // Runs the create-or-update sequence off the UI thread. Calls made during a run only
            // set runAgain, so a burst of solves gives at most one extra run, which uses the
            // fields as they are when it starts.
            _makeGlassJobCallback = () =>
            {
                // The lock covers both the check and the flag change, so two callers cannot both
                // see isRunning false.
                lock (runLock)
                if (!isRunning)
                {
                    isRunning = true;
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            if (!AuthComponentBase.TryAuthenticate())
                                return;

                            Guid userOrganizationId = AuthComponentBase.GetUserOrganizationId();
                            // Example: signed in to organization B with the map holding only A,
                            // the id becomes a new Guid and, once created, is stored under B;
                            // switching back to A restores A's id from the map.
                            if (_jobReferences.TryGetValue(userOrganizationId, out var id))
                            {
                                if (_jobReference.JobId != id)
                                    _jobReference.JobId = id;
                            }
                            else
                                _jobReference.JobId = Guid.NewGuid();

                            // The presence check can itself replace JobId, so it must run before
                            // the create or update that uses that id.
                            _jobAlreadyPresent = await IsGlassJobAlreadyPresent();

                            if (!_jobAlreadyPresent)
                            {
                                await MakeGlassJob();
                            }
                            else
                            {
                                await UpdateJobData();
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        finally
                        {
                            // Taken again because the finally block runs on the task's thread
                            // after the outer lock was released.
                            lock (runLock)
                            {
                                isRunning = false;
                                if (runAgain)
                                {
                                    runAgain = false;
                                    // Monitor locks are reentrant on the same thread and isRunning
                                    // is already false, so this starts a new task instead of
                                    // setting runAgain.
                                    _makeGlassJobCallback();
                                }
                            }
                        }
                    });
                }
                else
                    runAgain = true;
            };

            // If the component has no output yet, a new solve reads the inputs and fires the job
            // callback itself; otherwise the job callback runs with the inputs already held.
            _solveCallback = () =>
            {
                if (Params.Output[0].VolatileDataCount == 0)
                    ExpireSolution(true); // not solved since the sign-in: the solve makes the job with its inputs
                else
                    _makeGlassJobCallback();
            };
            AuthComponentBase.RegisterCallback(_solveCallback);

            // The callback still overrides this new id with the map entry for the current
            // organization, if one exists.
            if (Instances.ActiveCanvas?.Document != null && Instances.ActiveCanvas.Document.Enabled)
                {
                    _jobReference.JobId = Guid.NewGuid();
                }

            AuthComponentBase.InvokeCallbacks();
            // Forces a solve so the inputs are read and the job callback fires with them.
            ExpireSolution(true);
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Removes the same delegate instance that AddedToDocument registered.
            AuthComponentBase.UnregisterCallback(_solveCallback);
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // set Name input as Text Parameter
            pManager.AddTextParameter("Name", "N", "Glass job name", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "D", "Glass job description", GH_ParamAccess.item);
            pManager.AddParameter(new Param_OrganizationFolderReference(), "Path", "P",
                "Path where to save the model in https://apps.galreren.it/", GH_ParamAccess.item);
            // Only Name is required; SolveInstance returns with no output while it is missing.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Glass Model Reference", "G", "Reference of glass model data in https://apps.galreren.it/", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {

                // Returns before reading inputs, so no callback fires and the output stays empty
                // while not authenticated.
                if (!AuthComponentBase.TryAuthenticate())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                    return;
                }

                // input
                if (!DA.GetData(0, ref _jobName))
                    return;

                // Reset first because GetData leaves the target unchanged when the optional input
                // has no data, which would keep the previous description.
                _jobDescription = string.Empty;
                DA.GetData(1, ref _jobDescription);

                GH_OrganizationFolderReference organizationFolderReference = null;
                // Same reset for the folder, so removing the folder input clears it instead of
                // keeping the last one.
                _organizationFolderReference = null;
                DA.GetData(2, ref organizationFolderReference);

                if (organizationFolderReference != null)
                {
                    _organizationFolderReference = organizationFolderReference.Value;
                }

                // Null until AddedToDocument has run. The callback returns at once, so the output
                // below is set before the server calls finish.
                _makeGlassJobCallback?.Invoke();

                // output
                DA.SetData(0, _jobReferenceWrapper);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            // Saves the current id and, as JSON, the whole organization-to-job map, so a reopened
            // document reuses its job per organization.
            writer.SetString("GlassJobGuid", _jobReference.JobId.ToString());
            writer.SetString("JobReferences", JsonConvert.SerializeObject(_jobReferences));
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            if (Guid.TryParse(reader.GetString("GlassJobGuid"), out Guid jobId))
            {
                _jobReference.JobId = jobId;
            }
            else
            {
                // An unreadable id becomes Guid.Empty; the next callback replaces it from the map
                // or with a new Guid before any request.
                _jobReference.JobId = Guid.Empty;
            }
            string jobReferencesJson = "";
            // When the key is absent the current map is kept; a blank value gives an empty map.
            if (reader.TryGetString("JobReferences", ref jobReferencesJson))
            {
                if (!string.IsNullOrWhiteSpace(jobReferencesJson))
                    _jobReferences = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<Guid, Guid>>(jobReferencesJson);
                else
                    _jobReferences = new System.Collections.Generic.Dictionary<Guid, Guid>();
            }


            return base.Read(reader);
        }

        #endregion

        #region Properties
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Resources.Resources.NewGlassJobIcon;

        /// <summary>
        /// Grasshopper matches saved components by this id, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("87cdc5ce-a6a7-4b68-a4fe-5f13035fdec3");

        #endregion
    }
}
