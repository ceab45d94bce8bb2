// Test helpers: the host's part (document, inputs, wires, clicks, waits) and the API stand-in the tests talk to.
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using GlassHopper.Components;
using GlassHopper.Helpers;
using GlassHopper.Stubs;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here so the compiler accepts [ModuleInitializer] on a target framework that does
    /// not ship the attribute; the compiler matches it by its full name.
    /// </summary>
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace GlassHopper.Tests
{
    internal static class Host
    {
        public const string Email = "designer@glasshopper.test";
        public const string Password = "glasshopper";
        public static ApiServer Server;
        public static string ApiUri;

        /// <summary>Before any plug-in type is touched: the API stand-in on a free port, and a storage folder of the tests' own.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // The variables must be set before any plug-in type reads them, which is why this runs
            // as a module initializer and not in a test constructor.
            int port = FreePort();
            ApiUri = $"http://127.0.0.1:{port}";
            Environment.SetEnvironmentVariable("GLASSHOPPER_API_URI", ApiUri);
            // The port is part of the folder name, so each run's stored sign-ins stay apart.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "glasshopper-tests-" + port));
            Server = ApiServer.Start(port, 0);
        }

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port; the listener is stopped again so
        /// ApiServer can bind the same number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A new document in millimetres, the active one.</summary>
        public static GH_Document NewDocument(UnitSystem units = UnitSystem.Millimeters)
        {
            RhinoDoc.ActiveDoc.ModelUnitSystem = units;
            UnitsComponent.ConvertFromUI(0, UnitsComponent.UnitsKinds.Lenght, UnitsComponent.UnitsSystems.Metric);
            var doc = new GH_Document();
            Instances.DocumentServer.AddDocument(doc);
            return doc;
        }

        /// <summary>Places a component with the given input values (null keeps the default).</summary>
        public static T Add<T>(this GH_Document doc, T component, params object[] inputs) where T : GH_Component
        {
            // Value i goes to input i. A null value leaves that input at its default. An object[]
            // value sets several items on one input, and any other value sets a single item.
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] != null)
                    component.Params.Input[i].SetPersistentData(inputs[i] is object[] list ? list : new[] { inputs[i] });
            doc.AddObject(component, false);
            return component;
        }

        public static void Wire(this GH_Component to, int input, GH_Component from, int output = 0) => to.Params.Input[input].AddSource(from.Params.Output[output]);

        public static void Set(this GH_Component component, int input, params object[] values)
        {
            component.Params.Input[input].SetPersistentData(values);
            // Only marks the component stale; the next Solve recomputes it.
            component.ExpireSolution(false);
        }

        public static void Solve(this GH_Document doc)
        {
            // false: only expired objects are recomputed, not the whole document.
            doc.NewSolution(false);
            doc.WaitIdle(30000, 300);
        }

        public static void Click(this GH_Component component)
        {
            // Layout first, so Bounds is current even for a component that has never been drawn.
            component.Attributes.PerformLayout();
            var b = component.Attributes.Bounds;
            // Aims at the horizontal centre, 11 units above the bottom edge, where the component's
            // button is expected.
            component.Attributes.RespondToMouseDown(Instances.ActiveCanvas, new GH_CanvasMouseEvent(new PointF(b.X + b.Width / 2, b.Bottom - 11)));
        }

        /// <summary>Waits until the component shows one of the messages or an error, then until the document is idle.</summary>
        public static void WaitFor(this GH_Component component, params string[] messages)
        {
            // After 60 s the loop ends without throwing; the caller's assertions then fail.
            var end = DateTime.Now.AddSeconds(60);
            // An error also ends the wait, so a failing component does not hold the test for the
            // full minute.
            while (!messages.Contains(component.Message) && !component.Errors().Any() && DateTime.Now < end)
                Thread.Sleep(50);
            component.OnPingDocument()?.WaitIdle(30000, 600);
        }

        /// <summary>The values of an output, unwrapped.</summary>
        public static List<object> Out(this GH_Component component, int output)
            => component.Params.Output[output].VolatileData.Select(v => v is GH_ObjectWrapper w ? w.Value : v).ToList();

        /// <summary>
        /// Returns the first item of type T, or default(T) when there is none.
        /// </summary>
        public static T Out<T>(this GH_Component component, int output) => component.Out(output).OfType<T>().FirstOrDefault();

        public static List<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error).ToList();

        public static List<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning).ToList();

        /// <summary>Signs in with the sample account through an Auth component, as a user does.</summary>
        public static AuthComponentV2 SignIn(this GH_Document doc)
        {
            // Starts from no stored sign-in, so every test signs in the same way.
            SignOut();
            var auth = doc.Add(new AuthComponentV2(), Email, Password);
            // Solve before clicking, so the component has read its email and password inputs.
            doc.Solve();
            auth.Click();
            doc.WaitIdle(30000, 300);
            return auth;
        }

        /// <summary>Forgets every sign-in, as Logout does.</summary>
        public static void SignOut()
        {
            AuthComponentBase.ClearGalrerenAuthData();
            AuthComponentBase.ClearGoogleAuthData();
            SecureStorage.Clear();
            AuthComponentBase.ClearAuthAccount();
        }
    }
}
