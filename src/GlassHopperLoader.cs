/*
 * Runs when Grasshopper loads the plugin assembly to set up licensing and shutdown cleanup.
 * PriorityLoad probes a local service on port 3888 and, only if it answers within two seconds,
 * fetches an API token through Protection. Licensing failures are written to the Rhino command
 * line and loading still proceeds. It also hooks Rhino closing, where the shared HTTP clients are
 * released, and document-added events.
 */
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Grasshopper;
using Galreren;
using GlassHopper.Helpers;
using System;
using Rhino.Geometry;

namespace GlassHopper
{
    public class GlassHopperLoader : GH_AssemblyPriority
    {
        /// <summary>
        /// The order must stay in step with CATEGORY_KEYS so that a key's integer value picks its
        /// label: MESH is 5, which gives "06 - Mesh".
        /// </summary>
        public static readonly string[] CATEGORY_NAMES = new string[]
        {
            "01 - StartUp",
            "02 - Standard",
            "03 - Materials",
            "04 - Stratigraphy",
            "05 - Loads",
            "06 - Mesh",
            "07 - Restrains",
            "08 - Analysis",
            "09 - Results",
            "10 - Test"
        };

        public static readonly string LocalHostUri = "http://localhost:3888";
        /// <summary>
        /// The environment variable, when set, replaces the default API host; it is read once, when
        /// the class is initialized.
        /// </summary>
        public static readonly string AppsApiServerUri = Environment.GetEnvironmentVariable("GLASSHOPPER_API_URI") ?? "https://apps.vendor.example";
        public static readonly string AppsApiServerPrefix = "appsgalreren";
        public static readonly string AppsApiPath = "api/";

        public enum CATEGORY_KEYS : int
        {
            STARTUP,
            STANDARD,
            MATERIAL,
            STRATIGRAPHY,
            LOADS,
            MESH,
            RESTRAINS,
            ANALYSIS,
            RESULTS,
            TEST
        }

        /// <summary>
        /// Returns true only if a TCP connection to host:port completes within two seconds. A
        /// timeout, a refusal or any other exception gives false, and the calling thread blocks for
        /// up to that timeout.
        /// </summary>
        public static bool IsServerRunning(string host, int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)); // 2-second timeout
                    if (!success)
                        return false;

                    // The wait handle also signals when the attempt fails, so EndConnect throws in
                    // that case and the catch turns it into false.
                    client.EndConnect(result);
                    return true;
                }
            }
            catch
            {
                return false; // Error or no response
            }
        }


        public override GH_LoadingInstruction PriorityLoad()
        {
            // This is subscribed before the licensing attempt, so the shutdown cleanup is
            // registered even when licensing fails.
            RhinoApp.Closing += RhinoApp_Closing;
            try
            {
               // The host and port here match the local token endpoint that
               // Protection.InitGalrerenAuth calls.
               if (IsServerRunning("localhost",3888))
               {
                    Protection.InitGalrerenAuth("GlassHopper");
               }
            }
            catch (ProtectionException e)
            {
                RhinoApp.WriteLine(string.Format("GlassHopper plugin for Grasshoppper: {0}", e.Message));
            }
            Instances.DocumentServer.DocumentAdded += OnDocumentOpen;

            return GH_LoadingInstruction.Proceed;
        }

        private void OnDocumentOpen(GH_DocumentServer sender, GH_Document doc)
        {
        }

        private void RhinoApp_Closing(object sender, EventArgs e)
        {
            HttpClientFactory.DisposeAll();
        }
    }
}
