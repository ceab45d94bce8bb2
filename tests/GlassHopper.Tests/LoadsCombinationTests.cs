// Jobs 28-31: load combination, copy / paste through the clipboard, interlayer shear; and the table rule they rest on.
using Galreren.Model.Combinations;
using Galreren.Model.LoadCases;
using Galreren.Model.Materials;
using Galreren.Utilities.Units;
using GlassHopper.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Xunit;

namespace GlassHopper.Tests
{
    public class LoadsCombinationTests
    {
        /// <summary>A combination: coefficients by input index (0 SW, 1 WP, 9 TS, ...), shears, name, usage.</summary>
        static LoadCombinationComponent Comb(GH_Document doc, string name, int usage, double[] shears, params (int input, double value)[] coefficients)
        {
            var inputs = new object[17];
            foreach (var (input, value) in coefficients) inputs[input] = value;
            (inputs[14], inputs[15], inputs[16]) = (shears?.Cast<object>().ToArray(), name, usage);
            return doc.Add(new LoadCombinationComponent(), inputs);
        }

        static IEnumerable<(string, double)> Coefficients(GlassCombination c) => c.Coefficients.Select(k => (k.LoadCase.Name, k.Coefficient));

        /// <summary>Stratigraphy glass 6 / interlayer 0.76 / glass 6 through the Layer and Stratigraphy components.</summary>
        static GH_Component Stratigraphy(GH_Document doc, InterlayerMaterial interlayer)
        {
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var strat = doc.Add(new StratigraphyComponent());
            foreach (var (material, t) in new[] { ((object)null, 6.0), (new GH_ObjectWrapper(interlayer), 0.76), (null, 6.0) })
            {
                var layer = doc.Add(new LayerComponent(), material, t);
                if (material == null) layer.Wire(0, glass);
                strat.Wire(0, layer);
            }
            return strat;
        }

        [Fact]
        public void CombinationKeepsItsGuidUntilAnInputChanges()
        {
            var doc = LoadsTests.Doc();
            var uls = Comb(doc, "ULS", 1, new[] { 0.4, 0.001 }, (0, 1.0), (1, 1.5), (9, 0.6));
            var unnamed = Comb(doc, null, 7, null, (3, 1.0));
            doc.Solve();
            // zero coefficients are left out; shears below 0.01 MPa are raised to it; usage out of 0..2 -> Unused
            var c = uls.Out<GlassCombination>(0);
            Assert.Equal(new[] { ("Self Weight", 1.0), ("Wind Pressure", 1.5), ("Temperature Summer", 0.6) }, Coefficients(c));
            Assert.Equal(("ULS", LoadCombinationUsages.Strength, LimitStates.ServiceArea), (c.Name, c.Usage, c.LimitState));
            Assert.Equal(new[] { 0.4, 0.01 }, c.InterlayersShearModulesOverride);
            var u = unnamed.Out<GlassCombination>(0);
            Assert.Equal(("Comb_1", LoadCombinationUsages.Unused, SeasonsTypes.NoSeason), (u.Name, u.Usage, u.SeasonType));
            Assert.Equal(SeasonsTypes.Summer, c.SeasonType);

            uls.ExpireSolution(false);
            doc.Solve();
            Assert.Equal(c.Guid, uls.Out<GlassCombination>(0).Guid);
            uls.Set(1, 1.2);
            doc.Solve();
            var changed = uls.Out<GlassCombination>(0);
            Assert.NotEqual(c.Guid, changed.Guid);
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
            paste.Wire(0, doc.Add(new LoadSelfWeightComponent()));
            paste.Wire(0, doc.Add(new LoadWindComponent(), 1.0));
            paste.Wire(0, doc.Add(new ClimateTemperatureComponent(), null, 15.0));
            paste.Wire(1, Stratigraphy(doc, new InterlayerMaterial("PVB", 9, 0.49, 1070, 0)));
            doc.Solve();
            copy.Click();
            doc.WaitIdle(30000, 300);
            Assert.Equal("Data copied to clipboard.", Assert.Single(copy.RuntimeMessages(GH_RuntimeMessageLevel.Remark)));
            paste.Click();
            doc.WaitIdle(30000, 300);

            // the table goes through the clipboard in kPa and comes back in MPa
            var pasted = paste.Out(0).Cast<GlassCombination>().ToList();
            var original = new[] { uls, sls }.Select(c => c.Out<GlassCombination>(0)).ToList();
            Assert.Equal(original.Select(c => (c.Name, c.Usage)), pasted.Select(c => (c.Name, c.Usage)));
            Assert.Equal(original.Select(Coefficients), pasted.Select(Coefficients));
            Assert.Equal(original.Select(c => c.InterlayersShearModulesOverride.Single()), pasted.Select(c => Math.Round(c.InterlayersShearModulesOverride.Single(), 9)));
            Assert.Empty(paste.Errors());
        }

        [Fact]
        public void ShearComesFromTheInterlayerTablesAtTheShortestDurationAndTheSeasonTemperature()
        {
            var doc = LoadsTests.Doc();
            var pvb = new InterlayerMaterial("PVB", 9, 0.49, 1070, 0);
            pvb.AddLoadDurationShearModules(new[] { (3.0, new[] { 100.0, 10, 1 }), (1.5768e9, new[] { 10.0, 1, 0.1 }) }.Select(d =>
            {
                var m = new InterlayerMaterial.LoadDurationModules { LoadDuration = d.Item1 };
                m.AddTemperatures(new[] { 0.0, 20, 40 }, d.Item2);
                return m;
            }).ToList());
            var wind = Comb(doc, "Wind", 1, null, (0, 1.0), (1, 1.5));
            var summer = Comb(doc, "Summer", 1, null, (0, 1.0), (9, 0.6));
            var snow = Comb(doc, "Snow", 1, null, (3, 1.0));
            var shear = doc.Add(new LoadCombinationShearComponent());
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
        }

        [Theory]
        [InlineData(UnitsConvert.PressureUnits.kPa, "400")]
        [InlineData(UnitsConvert.PressureUnits.psi, "58.015")]
        public void CombinationTableRowRoundTrips(UnitsConvert.PressureUnits units, string g1)
        {
            LoadCaseBase sw = new LoadCase("Self Weight", LoadCase.LoadCaseTypes.SelfWeight), wp = new LoadCase("Wind Pressure", LoadCase.LoadCaseTypes.WindPressure),
                ts = new ClimateLoadCase("Temperature Summer", ClimateLoadCase.Seasons.Summer, ClimateLoadCase.ClimateTypes.Temperature);
            var comb = new GlassCombination { Name = "ULS\twind", Usage = LoadCombinationUsages.Strength, InterlayersShearModulesOverride = new[] { 0.4 } };
            comb.AddLoadCaseCoefficient(sw, 1.35);
            comb.AddLoadCaseCoefficient(wp, 1.5);
            // 0.4 MPa = 400 kPa = 400000 / 6894.757 = 58.01510 psi; a tab in the name becomes a space
            var row = comb.ToStringTableRow(new List<LoadCaseBase> { sw, wp, ts }, units);
            Assert.StartsWith("ULS wind\t1\t1.35\t1.5\t0\t" + g1, row);
            var headers = GlassCombination.FromStringTableHeaders("Name\tUsage\tSelf Weight\tWind Pressure\tTemperature Summer\tG1\t");
            Assert.Equal(6, headers.Count);

            var back = new GlassCombination();
            Assert.True(back.FromStringTableRow(row, new HashSet<LoadCaseBase> { sw, wp, ts }, 1, headers, units));
            Assert.Equal(("ULS wind", LoadCombinationUsages.Strength), (back.Name, back.Usage));
            Assert.Equal(new[] { ("Self Weight", 1.35), ("Wind Pressure", 1.5) }, Coefficients(back)); // the zero is left out
            Assert.Equal(0.4, back.InterlayersShearModulesOverride.Single(), 12);
            // a load case missing from the loads is skipped; G1..Gn only when there is one per interlayer
            Assert.True(back.FromStringTableRow(row, new HashSet<LoadCaseBase> { wp }, 2, headers, units));
            Assert.Equal(new[] { ("Wind Pressure", 1.5) }, Coefficients(back));
            Assert.Empty(back.InterlayersShearModulesOverride);
            // no name, an undefined usage, or a coefficient that is not a number: the row is refused
            Assert.False(back.FromStringTableRow("\t1\t1", new HashSet<LoadCaseBase> { sw }, 0, headers, units));
            Assert.False(back.FromStringTableRow("A\t9\t1", new HashSet<LoadCaseBase> { sw }, 0, headers, units));
            Assert.False(back.FromStringTableRow("A\t1\tx", new HashSet<LoadCaseBase> { sw }, 0, headers, units));
        }
    }
}
