/*
 * Fetches a PDF analysis report for a glass job from a web API and saves it to disk, driven by a
 * Run button and a small state machine held in _status. Pressing Run sets RUNNING and expires the
 * solution. SolveInstance then checks inputs, stores the job reference and folder, switches to
 * WAITING and starts SendGetReport without awaiting it. While WAITING, each solve starts
 * WaitingUpdate, which animates the message and re-expires after half a second, so solving repeats
 * in a loop. When the request ends, SendGetReport stores the status code and either the error text
 * or the PDF bytes, sets READY and expires; the READY solve writes the file or reports the failure
 * and returns to IDLE.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Definitions;
using GlassHopper.Helpers;
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Rhino.FileIO;
using GlassHopper.Resources;
using System.Net.Http;
using GlassHopper.Attributes;

namespace GlassHopper.Components
{
    public class GlassReportComponent : GH_Component
    {
        /// <summary>
        /// Stage of the button-driven cycle; the solver and the async tasks both read and change
        /// it.
        /// </summary>
        ExecutionStatus _status;
        GlassJobReference _glassJobReference;
        private readonly object _lockObj = new();
        byte[] pdfContent = [];
        /// <summary>
        /// Starts at 400 and is overwritten by each request; 0 marks a request that threw.
        /// </summary>
        int _responseStatus = (int)System.Net.HttpStatusCode.BadRequest;
        string _responseMessage = "";
        /// <summary>
        /// Cycles 1, 2, 3, 0 to give the waiting message 1, 2, 3, then 0 trailing dots.
        /// </summary>
        int _waitingCounter = 1;
        /// <summary>
        /// Reset at every run and filled from input P if given; the READY branch may rewrite it to
        /// the directory it resolves.
        /// </summary>
        string folderPath = string.Empty;

        public GlassReportComponent()
          : base("Glass Report", "GR", "Get analysis report of the glass", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentOneButtonAttributes(this, "Run");
            ((ComponentOneButtonAttributes)m_attributes).ButtonPressed += () =>
            {
                // Presses are ignored while a request is in flight, so only one request runs at a
                // time.
                if (_status == ExecutionStatus.RUNNING || _status == ExecutionStatus.WAITING)
                    return;
                _status = ExecutionStatus.RUNNING;
                // Recomputing now reaches SolveInstance in the RUNNING branch.
                ExpireSolution(true);
            };
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Glass Model Reference", "G", "Reference of glass model data in https://apps.glassportal.example/", GH_ParamAccess.item);
            int id = pManager.AddTextParameter("Report Directory Path", "P", "Path to the folder where the file is saved.", GH_ParamAccess.item);
            pManager[id].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Response", "R", "API Response", GH_ParamAccess.item);
            pManager.AddTextParameter("Report File Path", "F", "File path to the PDF report.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // A normal recompute while idle, such as after an input change, returns here, so
                // the server is only contacted after Run.
                if (_status == ExecutionStatus.IDLE)
                    return;
                else if (_status == ExecutionStatus.WAITING)
                {
                    // Not awaited: the solve ends at once, and the delayed ExpireSolution inside
                    // WaitingUpdate drives the next solve.
                    WaitingUpdate();
                    return;
                }
                else if (_status == ExecutionStatus.READY)
                {
                    // Any code from 200 to 299 counts as success.
                    if (_responseStatus > 199 && _responseStatus < 300)
                    {
                        DA.SetData(0, "200 - Report completed");

                        byte[] pdfBytes = pdfContent;

                        string ghFilePath = OnPingDocument()?.FilePath ?? string.Empty;

                        // A path naming a file that does not exist yet, such as "C:\out\r.pdf", is
                        // reduced to its folder "C:\out"; the file name still comes from the
                        // document.
                        if (!string.IsNullOrWhiteSpace(folderPath) && !Directory.Exists(folderPath) && Path.HasExtension(folderPath))
                        {
                            // Se includi anche il file
                            folderPath = Path.GetDirectoryName(folderPath);
                        }
                        // With no folder given, the folder of the saved Grasshopper file is used;
                        // if that gives no existing folder, the temp folder is used.
                        if (string.IsNullOrWhiteSpace(folderPath))
                        {
                            // Usa la stessa cartella del file GH
                            folderPath = Path.GetDirectoryName(ghFilePath);
                            if (string.IsNullOrWhiteSpace(folderPath) || !Directory.Exists(folderPath))
                            {
                                // fallback: cartella temporanea
                                folderPath = Path.GetTempPath();
                            }
                        }

                        // Crea la cartella se non esiste
                        Directory.CreateDirectory(folderPath);

                        // Costruisci il percorso PDF
                        string baseName = Path.GetFileNameWithoutExtension(ghFilePath);
                        // A document named "tower.gh" gives "tower.pdf"; an unsaved document has
                        // no name and gives "glass_report.pdf". An existing file with that name is
                        // overwritten.
                        if (string.IsNullOrWhiteSpace(baseName))
                            baseName = "glass_report";
                        string pdfFileName = baseName + ".pdf";
                        string pdfPath = Path.Combine(folderPath, pdfFileName);

                        // Salva il contenuto del PDF
                        File.WriteAllBytes(pdfPath, pdfBytes);

                        DA.SetData(1, pdfPath);
                        // Back to IDLE, so later recomputes do nothing until Run is pressed again.
                        _status = ExecutionStatus.IDLE;
                        Message = "Report Ready";
                    }
                    else
                    {
                        // A request that threw is shown here as "0 - Exception: ...".
                        DA.SetData(0, $"{_responseStatus} - {_responseMessage}");
                        DA.SetData(1, "");
                        Message = "Report Failed";
                        _status = ExecutionStatus.IDLE;
                    }
                    return;
                }
                else if (_status == ExecutionStatus.RUNNING)
                {
                    Message = "";
                    // Without authentication the run stops and goes back to IDLE, so the button
                    // works again.
                    if (!AuthComponentBase.TryAuthenticate())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }
                    // More than one item would make Grasshopper call the solver once per item, so
                    // lists are rejected outright.
                    if (Params.Input[0].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one glass model reference is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }
                    if (Params.Input[1].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one report directory path is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    GH_ObjectWrapper glassJobWrapper = new(); // Creates an empty object wrapper
                    // Cleared so that a path from a previous run does not carry over when the
                    // optional input P is left empty.
                    folderPath = "";
                    // With no reference connected, the run stops silently.
                    if (!DA.GetData(0, ref glassJobWrapper))
                    {
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    _glassJobReference = glassJobWrapper.Value as GlassJobReference;
                    if (_glassJobReference == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong glass model reference object");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    DA.GetData(1, ref folderPath);

                    // Old bytes are dropped so a failed request cannot leave a previous report
                    // behind.
                    pdfContent = [];

                    // WAITING is set before the request starts; set after it, a fast reply could
                    // set READY first and then be overwritten.
                    _status = ExecutionStatus.WAITING;
                    SendGetReport();
                    Message = "Getting Glass Report";
                    // This recompute enters the WAITING branch and starts the message animation.
                    ExpireSolution(true);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from creating the folder or writing the file, ends
                // the cycle in IDLE.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                _status = ExecutionStatus.IDLE;
            }
        }

        /// <summary>
        /// Runs past the caller after its first await and reports back only through the shared
        /// fields and ExpireSolution.
        /// </summary>
        public async Task SendGetReport()
        {
            try
            {
                string url = $"{GlassHopperLoader.AppsApiPath}GlassChecker/report/{_glassJobReference.JobId}";

                HttpResponseMessage response = await HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, url, true, true);
                _responseStatus = (int)response.StatusCode; // Save http status code
                string responseBody = await response.Content.ReadAsStringAsync();

                // For a non-2xx reply the body text becomes the error message; otherwise the body
                // is read again as bytes for the PDF.
                if (_responseStatus < 200 || _responseStatus > 299)
                    _responseMessage = responseBody; // Message when error
                else
                    pdfContent = await response.Content.ReadAsByteArrayAsync();

                // Holding the lock keeps the status change and expiry from interleaving with the
                // WAITING check in WaitingUpdate.
                lock (_lockObj)
                {
                    _status = ExecutionStatus.READY;
                    ExpireSolution(true);
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + e.Message);
                lock (_lockObj)
                {
                    // 0 lies outside 200–299, so the READY solve reports this as a failure with
                    // the exception text.
                    _responseStatus = 0;
                    _responseMessage = "Exception: " + e.Message;
                    _status = ExecutionStatus.READY;
                    ExpireSolution(true);
                }
            }
        }

        /// <summary>
        /// Each WAITING solve calls this once; the 500 ms delay sets the pace of the loop.
        /// </summary>
        public async Task WaitingUpdate()
        {
            await Task.Delay(500);
            string waitingMessage = "Getting Glass Report";
            for (int i = 0; i < _waitingCounter % 4; i++)
                waitingMessage += ".";
            // Trace: counter 1 gives "Getting Glass Report." and becomes 2, then two dots, then
            // three, then none as it wraps to 0.
            _waitingCounter = (_waitingCounter + 1) % 4;
            lock (_lockObj)
            {
                // The loop continues only while still waiting; once READY, the counter is reset to
                // 1 so the next run starts with one dot.
                if (_status == ExecutionStatus.WAITING)
                {
                    Message = waitingMessage;
                    ExpireSolution(true);
                }
                else
                    _waitingCounter = 1;
            }
        }

        public override GH_Exposure Exposure { get => GH_Exposure.primary; }

        protected override Bitmap Icon => Resources.Resources.GlassDataIcon;


        /// <summary>
        /// Grasshopper uses this Guid to find the component in saved files, so changing it breaks
        /// existing definitions.
        /// </summary>
        public override Guid ComponentGuid => new("7d72d9bf-6e38-4928-8008-6e1bf92f68db");
    }
}
