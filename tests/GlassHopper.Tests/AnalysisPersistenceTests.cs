// Saving (Write to a GH_Chunk) and reopening (Read into a new component) of the components that keep state.
using System.Threading;
using System.Windows.Forms;
using Galreren.Model.Combinations;
using Galreren.Model.Materials;
using GH_IO.Serialization;
using GlassHopper.Components;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using Rhino.Geometry;
using Xunit;

namespace GlassHopper.Tests
{
    public class AnalysisPersistenceTests
    {
        /// <summary>
        /// Serialises the component into a fresh chunk named Object, as a saved document would hold
        /// it. The test fails at once if Write reports false, so later reads never see a
        /// half-written chunk.
        /// </summary>
        static GH_Chunk Save(GH_Component c)
        {
            var chunk = new GH_Chunk("Object");
            Assert.True(c.Write(chunk));
            return chunk;
        }

        /// <summary>
        /// Builds a blank component of the same type and restores it from the chunk alone, with no
        /// inputs, sources or document. Read returning false fails the test.
        /// </summary>
        static T Open<T>(GH_Chunk chunk) where T : GH_Component, new()
        {
            var c = new T();
            Assert.True(c.Read(chunk));
            return c;
        }

        /// <summary>The reopened component in the place of the saved one: same inputs, same recipients.</summary>
        static T Reopen<T>(T saved, GH_Chunk? chunk = null) where T : GH_Component, new()
        {
            // When no chunk is given, the saved component is written first, so a caller can pass
            // an edited chunk instead. Inputs are copied by index, which holds only while both
            // components declare the same inputs in the same order. The saved component is not
            // removed, so both solve side by side in one document.
            var c = Open<T>(chunk ?? Save(saved));
            for (int i = 0; i < saved.Params.Input.Count; i++)
            {
                c.Params.Input[i].SetPersistentData(saved.Params.Input[i].PersistentData.ToArray());
                foreach (var s in saved.Params.Input[i].Sources) c.Params.Input[i].AddSource(s);
            }
            saved.OnPingDocument().Add(c);
            return c;
        }

        [Fact]
        public void AnalysisResultsAreKeptInTheDocument()
        {
            var m = AnalysisTests.Build();
            AnalysisTests.Run(m.Analysis);
            // The reopened component gets the same wires and data as the analysis just run. After
            // Solve it must report the finished state from its stored results rather than wait for
            // a new run.
            var a = Reopen((GlassAnalysisComponentV2)m.Analysis); // solved without a click: the saved results
            m.Doc.Solve();
            Assert.Equal(("Analysis Ready", "200 - Analysis completed"), (a.Message, a.Out<string>(0)));
            // Stress working ratio, displacement keys, job id and mesh extents together check that
            // results, input and geometry all came back from the chunk, not only the status text.
            var (before, after) = (m.Analysis.Out<GlassAnalysisOutput>(1), a.Out<GlassAnalysisOutput>(1));
            Assert.Equal(before.StressesULS.Single().MaxWorkingRatioDetails.Wr, after.StressesULS.Single().MaxWorkingRatioDetails.Wr);
            Assert.Equal(before.ResultDisplacements.Keys, after.ResultDisplacements.Keys);
            Assert.Equal(m.Analysis.Out<GlassAnalysisInput>(2).JobId, a.Out<GlassAnalysisInput>(2).JobId);
            Assert.Equal(new Point3d(1000, 2000, 0), a.Out<Mesh>(3).GetBoundingBox(true).Max);
            // the plan limits: the free plan (6 combinations), written back as read
            var saved = Save(m.Analysis).GetString("PlansLimits");
            // Checked as a raw substring of the saved JSON, so any change in how the limits are
            // serialised (spacing, casing, property name) breaks this line.
            Assert.Contains("\"MaxCombinationPerAnalysis\":6", saved);
            // Comparing the text after Save, Open and Save again shows that Read keeps the stored
            // limits as they were, rather than reformatting or refetching them.
            Assert.Equal(saved, Save(Open<GlassAnalysisComponentV2>(Save(m.Analysis))).GetString("PlansLimits"));

            // Reopened in a new session with the sign-in kept and the plan lowered since: the plan of the silent sign-in applies.
            AnalysisTests.SetPlan("{\"MaxCombinationPerAnalysis\":1}");
            // Dropping the cached account makes the reopened component sign in again. It therefore
            // reads the lowered plan instead of the limits kept in its chunk.
            AuthComponentBase.ClearAuthAccount();
            try
            {
                var b = Reopen((GlassAnalysisComponentV2)m.Analysis);
                m.Doc.NewSolution(true); // as opening solves the whole document
                // The 300 ms quiet time lets the sign-in and any solutions it triggers settle
                // before the run. Without it, the run could still see the saved limit of 6.
                m.Doc.WaitIdle(30000, 300);
                AnalysisTests.Run(b);
                // The model built by AnalysisTests has two combinations, so a plan allowing one
                // must yield exactly this error and no other.
                Assert.Equal(new[] { "Analysis limits. The maximum number of combinations has been exceeded, 2 greater than 1." }, b.Errors());
            }
            finally { AnalysisTests.SetPlan("null"); }
        }

        // A document whose saved combinations or results name a type outside the model is refused, not built.
        [Fact]
        public void SavedTypesOutsideTheModelAreRefused()
        {
            // A $type that names a framework type, not a model type. The deserialiser must reject
            // it by name.
            const string foreign = "{\"$type\":\"System.Version, mscorlib\"}";
            var paste = new GH_Chunk("Object");
            paste.SetString("Combinations", "[{\"Coefficients\":[{\"LoadCase\":" + foreign + "}]}]");
            // Combinations are refused while reading: Read itself throws. A chunk carrying such a
            // type therefore cannot even be opened.
            Assert.Equal("Type 'System.Version, mscorlib' is not expected.", Assert.Throws<JsonSerializationException>(() => new LoadCombinationPasteComponent().Read(paste)).Message);

            var m = AnalysisTests.Build();
            var saved = Save(m.Analysis);
            // Only the Results entry is altered and the rest of the chunk stays valid, so Read
            // succeeds (Open asserts it). The refusal surfaces later, as the component's single
            // runtime error when it solves.
            saved.SetString("Results", "{\"Layers\":" + foreign + "}");
            var a = Reopen((GlassAnalysisComponentV2)m.Analysis, saved);
            m.Doc.Solve();
            Assert.Equal(new[] { "Type 'System.Version, mscorlib' is not expected." }, a.Errors());
        }

        [Fact]
        public void ComponentStateIsKeptInTheDocument()
        {
            var doc = Host.NewDocument();
            // Signed in so that the components needing an account can solve while the document is
            // first built.
            doc.SignIn();
            var job = doc.Add(new GlassJobComponent(), "Kept job");
            var combination = doc.Add(new LoadCombinationComponent(), 1.0, 1.5);
            var folder = doc.Add(new PathToOrganizationFolderComponent(), "Projects/Tower A");
            var interlayers = doc.Add(new InterlayerCatalogueComponent(), 0);
            var silicones = doc.Add(new StructuralSiliconesCatalougueComponent(), 2);
            // The null gives input 0 no value of its own; that input is wired to the material on
            // the next line.
            var glass = doc.Add(new LayerComponent(), null, 10.0);
            glass.Wire(0, doc.Add(new MaterialEN16612GlassComponent()));
            var paste = doc.Add(new LoadCombinationPasteComponent());
            paste.Wire(0, doc.Add(new LoadWindComponent(), 1.0));
            var strat = doc.Add(new StratigraphyComponent());
            strat.Wire(0, glass);
            paste.Wire(1, strat);
            doc.Solve();
            // The Windows Forms clipboard works only on a single-threaded apartment thread. A
            // dedicated STA thread sets the text and is joined before the click. The tab-separated
            // header and row give the wind combination checked below.
            var t = new Thread(() => Clipboard.SetText("Name\tUsage\tWind Pressure\nULS wind\t1\t1.5"));
            t.SetApartmentState(ApartmentState.STA);
            t.Start(); t.Join();
            paste.Click();
            // The paste completes asynchronously, so the test waits for a quiet document before
            // its output is read and saved.
            doc.WaitIdle(30000, 300);

            // job reference (the job made for the organisation), combination (its Guid), pasted combinations
            var jobId = job.Out<GlassJobReference>(0).JobId;
            // The job id was read before reopening, so the check below shows that the reopened job
            // reuses the stored reference rather than creating a new job.
            var job2 = Reopen(job);
            var combination2 = Reopen(combination);
            var paste2 = Reopen(paste);
            doc.Solve();
            Assert.Equal(jobId, job2.Out<GlassJobReference>(0).JobId);
            Assert.Equal(combination.Out<GlassCombination>(0).Guid, combination2.Out<GlassCombination>(0).Guid);
            var pasted = paste.Out<GlassCombination>(0);
            // The pasted row yields one combination with a single coefficient of 1.5. Its Guid
            // must survive reopening, like that of the single combination.
            Assert.Equal(("ULS wind", 1.5), (pasted.Name, pasted.Coefficients.Single().Coefficient));
            Assert.Equal(pasted.Guid, paste2.Out<GlassCombination>(0).Guid);
            // folder: Projects/Tower A, written back as read
            var saved = Save(folder).GetString("OrganizationFolder");
            Assert.Contains("4aa1637c-c09a-4d7f-abb6-efb9adbd5263", saved);
            // Save, Open and Save again must reproduce the folder text unchanged, so Read stores
            // exactly what it was given.
            Assert.Equal(saved, Save(Open<PathToOrganizationFolderComponent>(Save(folder))).GetString("OrganizationFolder"));

            // catalogues reopened without the web services: what the file keeps
            Host.SignOut();
            // After signing out, a fresh document holds only components opened from their chunks,
            // so their outputs can come only from what Write stored.
            var doc2 = Host.NewDocument();
            var interlayers2 = doc2.Add(Open<InterlayerCatalogueComponent>(Save(interlayers)), 0);
            var silicones2 = doc2.Add(Open<StructuralSiliconesCatalougueComponent>(Save(silicones)), 2);
            doc2.Solve();
            Assert.Equal(interlayers.Out<InterlayerMaterial>(0), interlayers2.Out<InterlayerMaterial>(0)); // with its shear tables
            Assert.Equal(2.4, silicones2.Out<double>(0));
        }
    }
}
