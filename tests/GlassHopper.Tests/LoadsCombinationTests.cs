// Load Combination, Copy / Paste Combinations through the clipboard, Load Combination Shear.
using Galreren.Model.Combinations;
using Galreren.Model.LoadCases;
using Galreren.Model.Materials;
using GlassHopper.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Xunit;

namespace GlassHopper.Tests
{
    /// <summary>
    /// Tests how combinations are built, copied and pasted, and given interlayer shear moduli. Each
    /// test starts from LoadsTests.Doc() and places LoadCombinationComponent instances through
    /// Comb, which sets inputs by index. It then wires those components into the copy, paste or
    /// shear components, solves the document and compares the GlassCombination outputs.
    /// Stratigraphy and Interlayer build the layered pane and the interlayer shear tables that the
    /// shear component reads. The copy and paste buttons share the clipboard, so the copy click
    /// must come before the paste click.
    /// </summary>
    public class LoadsCombinationTests
    {
        /// <summary>A combination: coefficients by input index (0 SW, 1 WP, 9 TS, ...), shears, name, usage.</summary>
        static LoadCombinationComponent Comb(GH_Document doc, string name, int usage, double[] shears, params (int input, double value)[] coefficients)
        {
            // Unset entries stay null, and Host.Add skips nulls, so those inputs keep their
            // defaults; index 14 takes the shears, 15 the name and 16 the usage.
            var inputs = new object[17];
            // If an input index is given twice, the later value wins.
            foreach (var (input, value) in coefficients) inputs[input] = value;
            (inputs[14], inputs[15], inputs[16]) = (shears?.Cast<object>().ToArray(), name, usage);
            // The shear array goes in as an object[], which Add treats as a list; null shears
            // leave the input at its default.
            return doc.Add(new LoadCombinationComponent(), inputs);
        }

        /// <summary>
        /// Pairs of load case name and coefficient can be compared by value with Assert.Equal, in
        /// the combination's own order.
        /// </summary>
        static IEnumerable<(string, double)> Coefficients(GlassCombination c) => c.Coefficients.Select(k => (k.LoadCase.Name, k.Coefficient));

        /// <summary>Stratigraphy glass 6 / interlayer 0.76 / glass 6 (/ interlayer 0.76 / glass 6 ...) through the Layer and Stratigraphy components.</summary>
        static GH_Component Stratigraphy(GH_Document doc, params InterlayerMaterial[] interlayers)
        {
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var strat = doc.Add(new StratigraphyComponent());
            // Each interlayer adds a 6 mm glass layer and then a 0.76 mm interlayer, and a final 6
            // mm glass layer closes the stack; two interlayers give 6, 0.76, 6, 0.76, 6.
            foreach (var (material, t) in interlayers.SelectMany(i => new[] { ((object)null, 6.0), (new GH_ObjectWrapper(i), 0.76) }).Append((null, 6.0)))
            {
                // Interlayers carry their material wrapped in GH_ObjectWrapper; glass layers pass
                // null and keep the default.
                var layer = doc.Add(new LayerComponent(), material, t);
                // A null material marks a glass layer, which takes its material from the wired EN
                // 16612 glass component.
                if (material == null) layer.Wire(0, glass);
                strat.Wire(0, layer);
            }
            return strat;
        }

        [Fact]
        public void CombinationKeepsItsGuidUntilAnInputChanges()
        {
            var doc = LoadsTests.Doc();
            // Shears 0.4 and 0.001 MPa; the second is expected to come out raised to 0.01.
            var uls = Comb(doc, "ULS", 1, new[] { 0.4, 0.001 }, (0, 1.0), (1, 1.5), (9, 0.6));
            // Usage 7 is outside 0..2, and the null name is expected to become "Comb_1".
            var unnamed = Comb(doc, null, 7, null, (3, 1.0));
            doc.Solve();
            // zero coefficients are left out; shears below 0.01 MPa are raised to it; usage out of 0..2 -> Unused
            var c = uls.Out<GlassCombination>(0);
            Assert.Equal(new[] { ("Self Weight", 1.0), ("Wind Pressure", 1.5), ("Temperature Summer", 0.6) }, Coefficients(c));
            Assert.Equal(("ULS", LoadCombinationUsages.Strength, LimitStates.ServiceArea), (c.Name, c.Usage, c.LimitState));
            Assert.Equal(new[] { 0.4, 0.01 }, c.InterlayersShearModulesOverride);
            var u = unnamed.Out<GlassCombination>(0);
            Assert.Equal(("Comb_1", LoadCombinationUsages.Unused, SeasonsTypes.NoSeason), (u.Name, u.Usage, u.SeasonType));
            // Summer is expected for the combination that holds a Temperature Summer coefficient
            // (input 9), and NoSeason for the one that holds only input 3.
            Assert.Equal(SeasonsTypes.Summer, c.SeasonType);

            // Re-solving without an input change must give the same Guid.
            uls.ExpireSolution(false);
            doc.Solve();
            Assert.Equal(c.Guid, uls.Out<GlassCombination>(0).Guid);
            uls.Set(1, 1.2);
            doc.Solve();
            var changed = uls.Out<GlassCombination>(0);
            Assert.NotEqual(c.Guid, changed.Guid);
            // Index 1 is Wind Pressure, because the zero coefficients are left out and the order
            // is Self Weight, Wind Pressure, Temperature Summer.
            Assert.Equal(1.2, changed.Coefficients[1].Coefficient);
        }

        [Fact]
        public void CopyThenPasteGivesBackTheCombinations()
        {
            var doc = LoadsTests.Doc();
            var uls = Comb(doc, "ULS", 1, new[] { 0.4 }, (0, 1.35), (1, 1.5));
            var sls = Comb(doc, "SLS", 2, new[] { 0.3 }, (0, 1.0), (9, 0.6));
            var copy = doc.Add(new LoadCombinationCopyComponent());
            copy.Wire(0, uls);
            copy.Wire(0, sls);
            var paste = doc.Add(new LoadCombinationPasteComponent());
            // Paste gets one load for each load case in the copied tables (self weight, wind
            // pressure, summer temperature), plus a stratigraphy for the shears.
            paste.Wire(0, doc.Add(new LoadSelfWeightComponent()));
            paste.Wire(0, doc.Add(new LoadWindComponent(), 1.0));
            paste.Wire(0, doc.Add(new ClimateTemperatureComponent(), null, 15.0));
            paste.Wire(1, Stratigraphy(doc, new InterlayerMaterial("PVB", 9, 0.49, 1070, 0)));
            doc.Solve();
            copy.Click();
            doc.WaitIdle(30000, 300);
            Assert.Equal("Data copied to clipboard.", Assert.Single(copy.RuntimeMessages(GH_RuntimeMessageLevel.Remark)));
            // Paste reads what the earlier copy click put on the clipboard, so the order of the
            // two clicks matters.
            paste.Click();
            doc.WaitIdle(30000, 300);

            // the table goes through the clipboard in kPa and comes back in MPa
            var pasted = paste.Out(0).Cast<GlassCombination>().ToList();
            var original = new[] { uls, sls }.Select(c => c.Out<GlassCombination>(0)).ToList();
            Assert.Equal(original.Select(c => (c.Name, c.Usage)), pasted.Select(c => (c.Name, c.Usage)));
            Assert.Equal(original.Select(Coefficients), pasted.Select(Coefficients));
            // Rounding to 9 digits absorbs floating error from the kPa to MPa round trip.
            Assert.Equal(original.Select(c => c.InterlayersShearModulesOverride.Single()), pasted.Select(c => Math.Round(c.InterlayersShearModulesOverride.Single(), 9)));
            Assert.Empty(paste.Errors());
        }

        [Fact]
        public void ShearComesFromTheInterlayerTablesAtTheShortestDurationAndTheSeasonTemperature()
        {
            var doc = LoadsTests.Doc();
            // Tables at 0, 20 and 40 °C for 3 s and for 1.5768e9 s (50 x 365 x 86400 s, the
            // 50-year self-weight duration).
            var pvb = Interlayer(new[] { 0.0, 20, 40 }, (3.0, new[] { 100.0, 10, 1 }), (1.5768e9, new[] { 10.0, 1, 0.1 }));
            // Only a 3 s table, running to 60 °C, so at 50 °C it interpolates within its own
            // range.
            var hot = Interlayer(new[] { 0.0, 20, 40, 60 }, (3.0, new[] { 100.0, 10, 2, 0.5 }));
            var wind = Comb(doc, "Wind", 1, null, (0, 1.0), (1, 1.5));
            var summer = Comb(doc, "Summer", 1, null, (0, 1.0), (9, 0.6));
            var snow = Comb(doc, "Snow", 1, null, (3, 1.0));
            var shear = doc.Add(new LoadCombinationShearComponent());
            // The second component also gets the Snow combination, whose input-3 load case has no
            // matching load, so that component fails.
            var failing = doc.Add(new LoadCombinationShearComponent());
            var strat = Stratigraphy(doc, pvb);
            var temperatures = doc.Add(new ReferenceTemperaturesComponent(), 5.0, 30.0, 20.0);
            foreach (var c in new[] { shear, failing })
            {
                c.Wire(0, wind); c.Wire(0, summer); c.Wire(1, strat); c.Wire(3, temperatures);
                c.Wire(2, doc.Add(new LoadSelfWeightComponent()));              // 50 years
                c.Wire(2, doc.Add(new LoadWindComponent(), 1.0));                // 3 s
                c.Wire(2, doc.Add(new ClimateTemperatureComponent(), null, 15.0)); // 28800 s
            }
            failing.Wire(0, snow);
            doc.Solve();

            // Outputs follow the order the combinations were wired: Wind first, then Summer.
            var result = shear.Out(0).Cast<GlassCombination>().ToList();
            // Wind: shortest duration 3 s, no season -> 20 °C: G = 10 MPa (3 s table)
            // Summer: 28800 s at 30 °C: 3 s table 5.5, 50 years table 0.55; in log(duration):
            // 5.5 + (0.55 - 5.5) * ln(28800/3) / ln(1.5768e9/3) = 5.5 - 4.95 * 0.456648 = 3.239592
            Assert.Equal(10.0, result[0].InterlayersShearModulesOverride.Single(), 9);
            Assert.Equal(3.239592, result[1].InterlayersShearModulesOverride.Single(), 6);
            // the upstream combinations keep their own (empty) shears and their Guids pass through
            Assert.Empty(wind.Out<GlassCombination>(0).InterlayersShearModulesOverride);
            Assert.Equal(wind.Out<GlassCombination>(0).Guid, result[0].Guid);
            Assert.Equal("One or more load cases in combination are missing in the loads.", Assert.Single(failing.Errors()));

            // Two interlayers, summer at 50 °C: each reads its own tables at 50 °C, PVB's ending at 40 °C
            // (1 + (0.1 - 1) * 0.456648 = 0.589017), the other's at 50 °C (2 + (0.5 - 2) / 2 = 1.25, not 2 at PVB's 40 °C).
            var two = doc.Add(new LoadCombinationShearComponent());
            // Reference temperatures 5, 50 and 20 °C, so the summer combination is read at 50 °C.
            two.Wire(0, summer); two.Wire(1, Stratigraphy(doc, pvb, hot)); two.Wire(3, doc.Add(new ReferenceTemperaturesComponent(), 5.0, 50.0, 20.0));
            two.Wire(2, doc.Add(new LoadSelfWeightComponent())); two.Wire(2, doc.Add(new ClimateTemperatureComponent(), null, 15.0));
            doc.Solve();
            // One shear value per interlayer, in stratigraphy order.
            Assert.Equal(new[] { 0.589017, 1.25 }, two.Out<GlassCombination>(0).InterlayersShearModulesOverride.Select(g => Math.Round(g, 6)));
        }

        static InterlayerMaterial Interlayer(double[] temperatures, params (double duration, double[] modules)[] tables)
        {
            var interlayer = new InterlayerMaterial("PVB", 9, 0.49, 1070, 0);
            // Every table shares the same temperature list; each one pairs its load duration with
            // one modulus per temperature.
            interlayer.AddLoadDurationShearModules(tables.Select(d =>
            {
                var m = new InterlayerMaterial.LoadDurationModules { LoadDuration = d.duration };
                m.AddTemperatures(temperatures, d.modules);
                return m;
            }).ToList());
            return interlayer;
        }
    }
}
