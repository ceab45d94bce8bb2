// Loading, sign-in, organisations, logout, catalogues, folders, job and report, against the API stand-in.
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Galreren;
using Galreren.Model.Materials;
using GlassHopper.Attributes;
using GlassHopper.Components;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Helpers;
using GlassHopper.Stubs;
using GlassHopper.Types;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Xunit;

namespace GlassHopper.Tests
{
    public class SessionTests
    {
        // data.json: the sample user's organisations and the folders of Studio Vetro.
        static readonly Guid StudioVetro = new("ca2f22de-c010-4f72-abf6-89d762478ea2"), FacadeLab = new("2c1efe49-ccdb-410b-a353-8cd12608c7fb");
        /// <summary>
        /// Folder ids from the sample data: TowerA is compared with a job's folderId and Level12
        /// with the third folder listed, and both also appear as literal strings in the
        /// PathToOrganizationFolderWalksThePath rows, so changing one means changing the other.
        /// </summary>
        static readonly Guid TowerA = new("4aa1637c-c09a-4d7f-abb6-efb9adbd5263"), Level12 = new("67406a4c-f066-4f72-adf0-02df65b763a9");

        /// <summary>Removes every object, as closing the document does: callbacks unregistered, Logout's document lock released.</summary>
        static void Close(GH_Document doc)
        {
            // Every test calls this once it is done, inside finally where it changed shared
            // sign-in or organisation state, so components of a finished document no longer answer
            // to later tests' changes.
            foreach (var o in doc.Objects) doc.RemoveObject(o, false);
        }

        /// <summary>A call to the API stand-in with the current sign-in: status and body.</summary>
        static (int Status, string Body) Api(HttpMethod method, string path, string body = null)
        {
            // Only GET goes through GetAsync; any other method is sent with PutAsync, so this
            // helper can only read or put.
            var task = method == HttpMethod.Get ? HttpClientFactory.GetAsync(Host.ApiUri, path, true, true) : HttpClientFactory.PutAsync(Host.ApiUri, path, body, true, true);
            // Blocking on the task keeps the tests synchronous, and GetAwaiter().GetResult()
            // throws the request's own exception rather than an AggregateException.
            var response = task.GetAwaiter().GetResult();
            // The status is cast to int so callers compare it with plain numbers such as 200.
            return ((int)response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        /// <summary>Clicks the "Org:" row of an Auth V2 (just above its button) and picks an organisation from the menu that opens.</summary>
        static void PickOrganization(AuthComponentV2 auth, string name)
        {
            // Layout runs first so Bounds matches the current size before the click point is taken
            // from it.
            auth.Attributes.PerformLayout();
            var b = auth.Attributes.Bounds;
            // The point is the horizontal centre, 31 units above the bottom edge; if the rows of
            // these attributes change height, this offset must change with them.
            auth.Attributes.RespondToMouseDown(Instances.ActiveCanvas, new GH_CanvasMouseEvent(new PointF(b.X + b.Width / 2, b.Bottom - 31)));
            // The menu lives in a private field, read by reflection; if the field is renamed,
            // GetField returns null and the GetValue call throws.
            var menu = (ContextMenuStrip)typeof(ComponentComboPlusButtonAttributes).GetField("_orgMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auth.Attributes);
            // Single fails the test if no item, or more than one, carries that name.
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == name).PerformClick();
            // Waits for the re-solution the pick starts, so the caller's asserts see the new
            // organisation's results.
            auth.OnPingDocument().WaitIdle(30000, 300);
        }

        [Fact]
        public void PluginLoadsWithTheDesktopAppTokenAndClosingEndsTheRequests()
        {
            // Starts signed out so the first click can only find the desktop app's state, not a
            // token left by another test.
            Host.SignOut();
            // A second server on a free port plays the desktop app whose token the loader reads.
            var desktop = ApiServer.Start(Host.FreePort(), 3888);
            try
            {
                // Nobody signed in to the desktop app: an empty email gives its error and the plug-in stays signed out.
                var doc = Host.NewDocument();
                var auth = doc.Add(new AuthComponentV2());
                doc.Solve();
                auth.Click();
                doc.WaitIdle(30000, 300);
                // Single also proves there is exactly one error.
                Assert.Equal(("No info.", "Not authenticated"), (auth.Errors().Single(), auth.Out<string>(0)));

                // Signed in to it (the test's own call): the plug-in loads with its token, and the Auth component signs in with it.
                string token = desktop.SignInDesktopApp();
                // The loader runs only after the desktop sign-in, so its priority load finds the
                // token and stores it where Protection reads it back.
                Assert.Equal(GH_LoadingInstruction.Proceed, new GlassHopperLoader().PriorityLoad());
                Assert.Equal(token, Protection.GetApiToken());
                // The same Auth component, clicked again, now signs in with the loaded token
                // instead of failing.
                auth.Click();
                doc.WaitIdle(30000, 300);
                Assert.Equal("Authenticated (GALREREN), organization: Studio Vetro", auth.Out<string>(0));
                Close(doc);
            }
            finally
            {
                // Stopping the server and signing out run even when an assert fails, so no later
                // test inherits the desktop session.
                desktop.Stop();
                Host.SignOut();
            }

            // Closing Rhino ends a request that is still waiting for its answer.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var pending = HttpClientFactory.GetAsync($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}", "api-token", false, false);
                // Raising Rhino's closing event should end the pending request rather than leave
                // it hanging.
                RhinoApp.RaiseClosing();
                // ContinueWith gives a task that completes without throwing whether the request
                // was cancelled or faulted; Wait returns false after ten seconds, which fails the
                // assert.
                Assert.True(((Task)pending).ContinueWith(_ => { }).Wait(10000));
                // Either cancelled or faulted is accepted, as both mean the request ended without
                // an answer.
                Assert.True(pending.IsCanceled || pending.IsFaulted);
            }
            finally { silent.Stop(); }
        }

        [Fact]
        public void AuthSignsInSwitchesOrganizationAndRunsTheCallbacks()
        {
            // The folders component is added before any sign-in so that only the sign-in's
            // callback can give it results.
            Host.SignOut();
            var doc = Host.NewDocument();
            var folders = doc.Add(new OrganizationFoldersComponent());
            // The first Auth version is given a wrong password to check its error text and that it
            // stays signed out.
            var v1 = doc.Add(new AuthComponentV1_OBSOLETE(), Host.Email, "wrong");
            doc.Solve();
            v1.Click();
            doc.WaitIdle(30000, 300);
            Assert.Equal(new[] { "Invalid email or password." }, v1.Errors());
            Assert.Equal("Not authenticated", v1.Out<string>(0));

            // A plan that differs from data.json's free plan in every field.
            var plan = new PlanLimitsDto { MaxCalculationsPerWindow = 50, MaxCalculationsPerDay = 200, MaxCalculationsConcurrency = 3, MaxLayers = 9, MaxHoles = 4, MaxPackages = 5, MaxPointLoads = 6, MaxBarrierLoads = 7, MaxBoundingBoxArea = 1.5e7, MaxMeshNodes2D = 9000, MaxMeshNodes3D = 40000, MaxCombinationPerAnalysis = 12 };
            // The second version gets the right credentials, and its click signs in under the
            // default organisation.
            var auth = doc.Add(new AuthComponentV2(), Host.Email, Host.Password);
            doc.Solve();
            auth.Click();
            doc.WaitIdle(30000, 300);
            try
            {
                Assert.Equal("Authenticated (ACCOUNT), organization: Studio Vetro", auth.Out<string>(0));
                // Plan limits are read at sign-in; 5 layers is the sample data's free plan.
                Assert.Equal(5, AuthComponentBase.GetPlansLimits().MaxLayers); // data.json's free plan
                // The sign-in's callback re-solved the folders of Studio Vetro.
                Assert.Empty(folders.Errors());
                Assert.Equal("Projects", folders.Out(1).First().ToString());

                // The plan is put on the server before switching, so the switch can only show it
                // if it reloads the limits.
                Assert.Equal(200, Api(HttpMethod.Put, "api/test/plan-limits", JsonConvert.SerializeObject(plan)).Status);
                PickOrganization(auth, "Facade Lab");
                // The organisation id and the component's text are checked together so a switch
                // that updates one but not the other fails.
                Assert.Equal((FacadeLab, "Authenticated (ACCOUNT), organization: Facade Lab"), (AuthComponentBase.GetUserOrganizationId(), auth.Out<string>(0)));
                Assert.Equal(plan, AuthComponentBase.GetPlansLimits());
                // The folders component was re-solved by the switch and now lists the second
                // organisation's folders, depth first.
                Assert.Equal(new[] { "Canopies", "Canopies/Entrance" }, folders.Out(1).Select(p => p.ToString()));
            }
            finally
            {
                // A "null" body resets the server's plan, and the organisation is set back,
                // because both are shared by every later test.
                Api(HttpMethod.Put, "api/test/plan-limits", "null");
                AuthComponentBase.SetUserOrganizationId(StudioVetro);
                Close(doc);
            }
        }

        [Fact]
        public void LogoutSignsOutForGoodAndResolvesTheDependentComponents()
        {
            var doc = Host.NewDocument();
            // SignIn returns the Auth component so its output can be checked after logout.
            var auth = doc.SignIn();
            var path = doc.Add(new PathToOrganizationFolderComponent(), "Projects");
            var folders = doc.Add(new OrganizationFoldersComponent());
            var logout = doc.Add(new LogoutComponent());
            var counter = doc.Add(new Counter());
            // Wiring the counter to Logout's first output counts each solution in which Logout's
            // output was expired.
            counter.Wire(0, logout);
            doc.Solve();
            // Logout reports "False" until it has run.
            Assert.Equal(("False", "Projects"), (logout.Out<string>(0), path.Out<GH_OrganizationFolderReference>(0).Value.Name));
            Assert.Equal(5, folders.Out(0).Count);

            // A Logout in another document is refused while this document holds the lock.
            var other = Host.NewDocument();
            var otherLogout = other.Add(new LogoutComponent());
            other.Solve();
            Assert.StartsWith("This component cannot run because another document", otherLogout.Errors().Single());
            // Closing the other document removes its Logout so it holds nothing afterwards.
            Close(other);

            // The count is reset after the first solves so only the logout's solutions are
            // counted.
            counter.Solves = 0;
            logout.Click();
            doc.WaitIdle(30000, 300);
            try
            {
                Assert.Equal(("Logged Out", "True"), (logout.Message, logout.Out<string>(0)));
                // One solution means the click's re-solve; a second would mean Logout expired
                // itself while solving.
                Assert.Equal(1, counter.Solves); // Logout did not expire itself during its own solution
                Assert.False(AuthComponentBase.IsAuthenticated());
                Assert.False(AuthComponentBase.TryAuthenticate()); // the account's token is gone from the storage too
                // The dependants were re-solved: Auth shows signed out and the network components
                // give empty outputs.
                Assert.Equal("Not authenticated", auth.Out<string>(0));
                Assert.Empty(folders.Out(0));
                Assert.Empty(path.Out(0));
            }
            finally { Close(doc); }
        }

        [Fact]
        public void OrganizationFoldersListsEveryFolderWithItsPath()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var folders = doc.Add(new OrganizationFoldersComponent());
            doc.Solve();
            // data.json, Studio Vetro: Projects{Tower A{Level 12}, Pavilion}, Archive, depth first.
            Assert.Equal(new[] { "Projects", "Projects/Tower A", "Projects/Tower A/Level 12", "Projects/Pavilion", "Archive" }, folders.Out(1).Select(p => p.ToString()));
            // Index 2 of the depth-first list is Level 12, so the reference at that index must
            // carry its id.
            Assert.Equal(Level12, ((GH_OrganizationFolderReference)folders.Out(0)[2]).Value.FolderId);
            Close(doc);
        }

        /// <summary>
        /// Rows: forward slashes, backslashes, a path whose last part does not exist, and an empty
        /// input, which gives neither output nor warning.
        /// </summary>
        [Theory]
        [InlineData("Projects/Tower A/Level 12", "67406a4c-f066-4f72-adf0-02df65b763a9", null)]
        [InlineData(@"Projects\Tower A", "4aa1637c-c09a-4d7f-abb6-efb9adbd5263", null)]
        [InlineData("Projects/Tower B", null, "No folder matches the input path")]
        [InlineData("", null, null)]
        public void PathToOrganizationFolderWalksThePath(string input, string folderId, string warning)
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var path = doc.Add(new PathToOrganizationFolderComponent(), input);
            doc.Solve();
            // The null-conditional chain turns a missing output into null, so rows with no folder
            // compare null with null; Guid.ToString gives the lower-case hyphenated form the rows
            // use.
            Assert.Equal(folderId, path.Out<GH_OrganizationFolderReference>(0)?.Value?.FolderId.ToString());
            // SingleOrDefault gives null when there is no warning and fails if there is more than
            // one.
            Assert.Equal(warning, path.Warnings().SingleOrDefault());
            Assert.Empty(path.Errors());
            Close(doc);
        }

        /// <summary>Counts its solutions: one per solution in which what feeds it was expired.</summary>
        class Counter : GH_Component
        {
            /// <summary>
            /// Public so tests can read it and reset it to zero before the step they measure.
            /// </summary>
            public int Solves;
            public Counter() : base("Counter", "N", "", "Test", "Test") { }
            /// <summary>
            /// List access means a whole list of upstream items gives one SolveInstance call, not
            /// one per item, so Solves counts solutions.
            /// </summary>
            protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddGenericParameter("In", "I", "", GH_ParamAccess.list);
            protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }
            protected override void SolveInstance(IGH_DataAccess DA) => Solves++;
            /// <summary>
            /// A fixed id, as Grasshopper requires one per component type.
            /// </summary>
            public override Guid ComponentGuid => new("0b5bf5a4-7a2e-4c0e-9d0e-5a7c1f3e2b10");
        }

        [Fact]
        public void PathToOrganizationFolderStopsAskingWhileTheServerErrs()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var path = doc.Add(new PathToOrganizationFolderComponent(), "Projects");
            var counter = doc.Add(new Counter());
            // The counter follows the path component, so each of its solutions shows up in Solves.
            counter.Wire(0, path);
            doc.Solve();
            counter.Solves = 0;
            try
            {
                // A new input expires the path component once; a count above 1 would mean it
                // expired itself again while solving.
                path.Set(0, "Archive"); // another folder: one solution, not a second one from expiring itself mid-solve
                doc.Solve();
                Assert.Equal(("Archive", 1), (path.Out<GH_OrganizationFolderReference>(0).Value.Name, counter.Solves));
                counter.Solves = 0;

                // An organisation the server does not know: every folder request answers 404.
                AuthComponentBase.SetUserOrganizationId(Guid.NewGuid());
                doc.WaitIdle(30000, 500);
                Assert.Equal("Error: NotFound", path.Errors().Single());
                // The output holds a reference whose Value is null, not an empty output.
                Assert.Null(path.Out<GH_OrganizationFolderReference>(0).Value);
                // At most two solutions: the change of organisation and one more, rather than
                // repeated re-solutions while the server keeps failing.
                Assert.True(counter.Solves <= 2, $"{counter.Solves} solutions"); // it was 11: 1 + the host's cap of 10 re-solutions
            }
            finally
            {
                AuthComponentBase.SetUserOrganizationId(StudioVetro);
                Close(doc);
            }
        }

        [Fact]
        public void InterlayerCatalogueReadsTheMaterialsWithTheirShearTables()
        {
            // A metric document, so the catalogue's values are checked in MPa and kg/m³ without
            // conversion.
            var doc = LoadsTests.Doc(); // metric
            doc.SignIn();
            // Index 0 picks the first material; index 2 is past the two named values, so that
            // component must warn.
            var catalogue = doc.Add(new InterlayerCatalogueComponent(), 0);
            var missing = doc.Add(new InterlayerCatalogueComponent(), 2);
            // Made by hand with the catalogue's values, to compare the density that the catalogue
            // read.
            var byHand = doc.Add(new MaterialInterlayerComponent(), "PVB", 24.0, 0.49, 1070.0);
            doc.Solve();
            doc.WaitIdle(30000, 500);
            // The catalogue's names are written into the input's named values, each with its
            // index.
            var names = ((Param_Integer)catalogue.Params.Input[0]).NamedValues;
            Assert.Equal(new[] { "PVB standard=0", "Ionoplast stiff=1" }, names.Select(n => $"{n.Key}={n.Value}"));
            var pvb = catalogue.Out<InterlayerMaterial>(0);
            Assert.Equal(("PVB standard", 24.0, 0.49), (pvb.Name, pvb.ElasticModulusTension, pvb.Ni));
            Assert.Equal(byHand.Out<InterlayerMaterial>(0).Density, pvb.Density); // data.json: 1070 kg/m³, as made by hand
            // data.json, PVB: G(3 s) = 8 MPa at 20 °C and 1.5 at 30 °C: 25 °C -> (8 + 1.5) / 2 = 4.75;
            // G(60 s, 20 °C) = 2.8: sqrt(3 * 60) s lies halfway in log(duration) -> (8 + 2.8) / 2 = 5.4.
            double t = 25, t20 = 20;
            // The temperature is passed by ref, so each call gets its own variable; 9 is the
            // number of decimal places compared.
            Assert.Equal(4.75, pvb.GetShearModule(3, ref t), 9);
            Assert.Equal(5.4, pvb.GetShearModule(Math.Sqrt(180), ref t20), 9);
            Assert.Equal(new[] { "The requested material was not found. Check Authentication." }, missing.Warnings());
            // Standards as objects with their own id and name: skipped whole, the material's fields kept.
            var json = "[{'id':'c7dc5fd7-9ee1-4c23-94a0-465621fb4475','name':'PVB','standards':[{'id':'2c1efe49-ccdb-410b-a353-8cd12608c7fb','name':'EN 16613'}],'tensileYoungModulus':24}]";
            // Read through the catalogue's converter, the standards array of objects must not stop
            // the name and modulus from being read.
            var read = JsonConvert.DeserializeObject<InterlayerMaterial[]>(json, new Converter.InterlayerMaterialFromDBComverter()).Single();
            Assert.Equal(("PVB", 24.0), (read.Name, read.ElasticModulusTension));
            Close(doc);
        }

        [Fact]
        public void SiliconeCatalogueGivesTheElasticModulusOfTheChosenSilicone()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            // Index 2 is the third silicone and index 3 is past the list, so that component must
            // warn.
            var silicone = doc.Add(new StructuralSiliconesCatalougueComponent(), 2);
            var missing = doc.Add(new StructuralSiliconesCatalougueComponent(), 3);
            doc.Solve();
            doc.WaitIdle(30000, 500);
            // data.json: the third silicone, "high modulus", E = 2.4 MPa; there is no fourth.
            Assert.Equal("Structural silicone, high modulus=2", ((Param_Integer)silicone.Params.Input[0]).NamedValues.Select(n => $"{n.Key}={n.Value}").Last());
            // The single output is the chosen silicone's elastic modulus as a number.
            Assert.Equal(2.4, silicone.Out<double>(0));
            Assert.Equal(new[] { "The requested silicone material was not found. Make sure to be authenticated." }, missing.Warnings());
            Close(doc);
        }

        /// <summary>The job as the server keeps it, once <paramref name="ready"/> holds (the component writes it in the background).</summary>
        static JObject Job(Guid id, Func<JObject, bool> ready)
        {
            // Polls every 100 ms for up to 20 s and returns the last read, which may not meet
            // ready, or null if the last GET was not 200; callers that index into it then throw.
            JObject job = null;
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end && !(job != null && ready(job)); Thread.Sleep(100))
            {
                var (status, body) = Api(HttpMethod.Get, $"api/GlassChecker/jobs/{id}");
                job = status == 200 ? JObject.Parse(body) : null;
            }
            return job;
        }

        [Fact]
        public void GlassJobIsCreatedUpdatedAndKeptPerOrganization()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var path = doc.Add(new PathToOrganizationFolderComponent(), "Projects/Tower A");
            // Name and description are the first two inputs; the third is wired to the folder
            // path.
            var job = doc.Add(new GlassJobComponent(), "Pane A", "6/0.76/6");
            job.Wire(2, path);
            doc.Solve();
            try
            {
                var first = job.Out<GlassJobReference>(0).JobId;
                // Waits until folderId is a string, as the server's copy is written in the
                // background after the component solves.
                var created = Job(first, j => j["folderId"]?.Type == JTokenType.String);
                Assert.Equal(("Pane A", "6/0.76/6", TowerA, StudioVetro), ((string)created["name"], (string)created["description"], (Guid)created["folderId"], (Guid)created["organizationId"]));

                job.Set(0, "Pane B");
                // Set with no values empties the description, which the server then keeps as an
                // empty string.
                job.Set(1); // the description removed
                doc.Solve();
                // Renaming updates the same job rather than creating another.
                Assert.Equal(first, job.Out<GlassJobReference>(0).JobId);
                Assert.Equal("", (string)Job(first, j => (string)j["name"] == "Pane B")["description"]);

                // Another organisation: Tower A is not one of its folders, and the job there is a new one.
                AuthComponentBase.SetUserOrganizationId(FacadeLab);
                doc.WaitIdle(30000, 500);
                Assert.Equal("No folder matches the input path", path.Warnings().Single());
                var second = job.Out<GlassJobReference>(0).JobId;
                Assert.NotEqual(first, second);
                // A true predicate takes the first successful read, since the second job has no
                // later change to wait for.
                var moved = Job(second, j => true);
                Assert.Equal((FacadeLab, JTokenType.Null), ((Guid)moved["organizationId"], moved["folderId"].Type));

                // Back to the first organisation: its own job again.
                AuthComponentBase.SetUserOrganizationId(StudioVetro);
                doc.WaitIdle(30000, 500);
                // Back in StudioVetro the component gives that organisation's first job again, not
                // a third one.
                Assert.Equal(first, job.Out<GlassJobReference>(0).JobId);
            }
            finally
            {
                AuthComponentBase.SetUserOrganizationId(StudioVetro);
                Close(doc);
            }
        }

        [Fact]
        public void GlassReportWritesThePdfIntoTheFolder()
        {
            Host.SignOut();
            var doc = Host.NewDocument();
            // A unique temporary directory with a Reports folder inside, so deleting the parent at
            // the end removes everything.
            var folder = Path.Combine(Path.GetTempPath(), "glasshopper-report-" + Guid.NewGuid().ToString("N"), "Reports");
            Directory.CreateDirectory(folder);
            var job = doc.Add(new GlassJobComponent(), "Report pane");
            // The job input is left null here and filled by the wire below; the second input is
            // the output folder.
            var report = doc.Add(new GlassReportComponent(), null, folder);
            report.Wire(0, job);
            doc.Solve();
            // The job component was solved before the sign-in, so its job exists only once the
            // sign-in re-solves it.
            doc.SignIn(); // the job, placed before the sign-in, is made by it with its name
            Assert.Equal("Report pane", (string)Job(job.Out<GlassJobReference>(0).JobId, j => true)["name"]);
            report.Click();
            // Waits for either end state so a failure shows up in the assert below instead of as a
            // timeout.
            report.WaitFor("Report Ready", "Report Failed");
            Assert.Equal(("Report Ready", "200 - Report completed"), (report.Message, report.Out<string>(0)));
            var file = report.Out<string>(1);
            Assert.Equal(Path.Combine(folder, "glass_report.pdf"), file);
            // A PDF file starts with the bytes "%PDF".
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));

            // A file path as input: the report goes beside it. Run again and again: each run ends (a quick answer
            // used to be overwritten by the WAITING state, and the component animated "Getting Glass Report..." for ever).
            report.Set(1, Path.Combine(folder, "mine.pdf"));
            // Thirty runs, each given up to five seconds, polled every 20 ms, to reach "Report
            // Ready".
            for (int run = 0; run < 30; run++)
            {
                report.Click();
                for (var end = DateTime.Now.AddSeconds(5); report.Message != "Report Ready" && DateTime.Now < end;) Thread.Sleep(20);
                Assert.Equal("Report Ready", report.Message);
                // Each run lets the document settle before the next click.
                doc.WaitIdle(30000, 100);
            }
            // With a file path as input, the file still gets the name glass_report.pdf, in that
            // file's folder.
            Assert.Equal(Path.Combine(folder, "glass_report.pdf"), report.Out<string>(1));
            Close(doc);
            // Deletes the unique parent directory and all it holds.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }

        [Fact]
        public void NetworkComponentsRefuseToRunSignedOut()
        {
            // Signed out, each network component must refuse with the same error, the report too
            // once clicked.
            Host.SignOut();
            var doc = Host.NewDocument();
            var path = doc.Add(new PathToOrganizationFolderComponent(), "Projects");
            var folders = doc.Add(new OrganizationFoldersComponent());
            var job = doc.Add(new GlassJobComponent(), "Pane");
            var report = doc.Add(new GlassReportComponent(), new GlassJobReference { JobId = Guid.NewGuid() });
            doc.Solve();
            report.Click();
            doc.WaitIdle(30000, 300);
            foreach (var component in new GH_Component[] { path, folders, job, report })
                Assert.Equal("Not authenticated. Please use Auth Component to authenticate.", component.Errors().Single());
            // The refused job component gives no output.
            Assert.Empty(job.Out(0));
            Close(doc);
        }

        [Theory]
        [InlineData(0, "Only one glass model reference is allowed as input.")]
        [InlineData(1, "Only one report directory path is allowed as input.")]
        [InlineData(3, "404 - ")]
        public void GlassReportAnswersBadInput(int bad, string expected)
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var unknown = new GlassJobReference { JobId = Guid.NewGuid() };
            // Per row: two job references in one input, two directory paths, a string where a job
            // is expected, and an unknown job with a valid folder, which the server answers with
            // 404.
            var inputs = new[]
            {
                new object[] { new object[] { unknown, unknown } },
                new object[] { unknown, new object[] { "a", "b" } },
                new object[] { "job" },
                new object[] { unknown, Path.GetTempPath() },
            }[bad];
            var report = doc.Add(new GlassReportComponent(), inputs);
            doc.Solve();
            report.Click();
            report.WaitFor("Report Ready", "Report Failed");
            // Input checks fail as component errors; the unknown job fails later, in the report's
            // message and outputs.
            if (bad < 3)
                Assert.Equal(expected, report.Errors().Single());
            else
            {
                // A failed report gives no file path.
                Assert.Equal(("Report Failed", ""), (report.Message, report.Out<string>(1)));
                Assert.StartsWith(expected, report.Out<string>(0));
            }
            Close(doc);
        }

        [Fact]
        public void PathToOrganizationFolderTakesOnePath()
        {
            var doc = Host.NewDocument();
            doc.SignIn();
            var path = doc.Add(new PathToOrganizationFolderComponent(), new object[] { new object[] { "Projects", "Archive" } });
            doc.Solve();
            // Distinct collapses the error, which is added once for each item the host runs.
            Assert.Equal(new[] { "Only one item is allowed as input." }, path.Errors().Distinct()); // once per item, as the host runs an item input
            Close(doc);
        }
    }
}
