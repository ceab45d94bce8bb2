// Units, standards, materials, layers, stratigraphy, reference temperatures, analysis options
// and the rules they rest on (unit conversions, stratigraphy order and code, interlayer shear interpolation).
using System.Linq;
using Galreren.Model.Materials;
using Galreren.Model.Sections.Glass;
using Galreren.Model.Standards;
using Galreren.Model.Loads;
using GlassHopper.Components;
using GlassHopper.Definitions;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;
using static Galreren.Model.Materials.GlassMaterialEn16612;
using U = Galreren.Utilities.Units.UnitsConvert;

namespace GlassHopper.Tests
{
    /// <summary>
    /// The unit system is static and outlives a document, so each test sets it again through a
    /// solved Units component.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Spelled as the component emits it; the tests compare the whole text.
        /// </summary>
        const string Mismatch = "There is a mismatch between Rhino document units and choosen units";

        /// <summary>A new document in the given units with a solved Units component (sets the static system).</summary>
        static GH_Document Doc(UnitSystem units, int system)
        {
            var doc = Host.NewDocument(units);
            doc.Add(new UnitsComponent(), system);
            doc.Solve();
            return doc;
        }

        /// <summary>
        /// Rounded to 6 places so that, for example, 0.076 cm * 10 compares equal to 0.76 mm.
        /// </summary>
        static double[] Thicknesses(GH_Component stratigraphy) => stratigraphy.Out<GlassPlateProperty>(0).Layers.Select(l => System.Math.Round(l.Thickness, 6)).ToArray();

        // Units: Metric expects mm/cm/m documents, Imperial in/ft ones; the other way round warns.
        [Theory]
        [InlineData(UnitSystem.Millimeters, 0, U.LengthUnits.mm, false)]
        [InlineData(UnitSystem.Inches, 0, U.LengthUnits.inch, true)]
        [InlineData(UnitSystem.Feet, 1, U.LengthUnits.ft, false)]
        [InlineData(UnitSystem.Meters, 1, U.LengthUnits.m, true)]
        public void UnitsSetsTheSystemAndWarnsOnDocumentMismatch(UnitSystem docUnits, int system, U.LengthUnits length, bool warns)
        {
            // The Units component is left unsolved until doc.Solve, so the assertions see the
            // system this document sets.
            var doc = Host.NewDocument(docUnits);
            var units = doc.Add(new UnitsComponent(), system);
            doc.Solve();
            Assert.Equal((UnitsComponent.UnitsSystems)system, UnitsComponent.GetCurrentSystem());
            Assert.Equal(length, UnitsComponent.CurrentDocumentLength());
            Assert.Equal(warns ? new[] { Mismatch } : new string[0], units.Warnings());
        }

        // Units: imperial inputs as the descriptions say (psi, lb/ft^3, 1/degF) reach the model in SI.
        [Fact]
        public void ImperialInputsReachTheModelInSI()
        {
            var doc = Doc(UnitSystem.Inches, 1);
            // Inputs are name, E (psi), Poisson ratio, strength (psi), density (lb/ft³) and alpha
            // (1/degF).
            var glass = doc.Add(new MaterialEN16612GlassComponent(), "G", 1e7, 0.23, 1e4, 100.0, 5e-6);
            // 100 psi * 0.00689475729 = 0.689 MPa. An alpha of 1e-4 per degF becomes 1.8e-4 per
            // degC.
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 100.0, null, null, 1e-4);
            // An alpha of 0.001 per degF becomes 0.0018 per degC.
            var air = doc.Add(new MaterialAirComponent(), "Air", null, 0.001);
            doc.Solve();
            var g = glass.Out<GlassMaterialEn16612>(0);
            // 1 psi = 4.4482216152605 N / 645.16 mm^2 = 0.00689475729 MPa: 1e7 psi = 68947.57 MPa, 1e4 psi = 68.95 MPa
            Assert.Equal(68947.5729, g.ElasticModulus, 3);
            Assert.Equal(68.9475729, g.CharacteristicStrength, 6);
            Assert.Equal(0.689475729, pvb.Out<InterlayerMaterial>(0).ElasticModulusTension, 8);
            // 100 lb/ft^3 = 45.359237 kg / 0.028316846592 m^3 = 1601.846 kg/m^3, kept as 1e-6 of it
            Assert.Equal(1.601846e-3, g.Density, 9);
            // a length grows by alpha per degree: 5e-6 per degF = 5e-6 * 1.8 per degC
            Assert.Equal(9e-6, g.AlfaThermalExpansion, 12);
            Assert.Equal(1.8e-4, pvb.Out<InterlayerMaterial>(0).AlfaThermalExpansion, 12);
            Assert.Equal(1.8e-3, air.Out<AirMaterial>(0).AlfaThermalExpansion, 12);
            // displacements in inches, as lengths
            Assert.Equal(25.4, UnitsComponent.ConvertFromUI(1, UnitsComponent.UnitsKinds.Displacement, UnitsComponent.UnitsSystems.Imperial), 12);
        }

        // Standards: EN16612 carries its inputs and the fixed psi factors; the ASTM ones give their own standard.
        [Fact]
        public void StandardsGiveTheirStandardObjects()
        {
            var doc = Doc(UnitSystem.Millimeters, 0);
            // Inputs are gamma MA, gamma Mv and the CC0 flag. The psi factors are not inputs and
            // are checked as fixed values.
            var en = doc.Add(new StandardEN16612Component(), 2.0, 1.3, true);
            var astm = doc.Add(new StandardASTM1300Component());
            var astm24 = doc.Add(new StandardASTM1300_24Component());
            doc.Solve();
            var s = en.Out<StandardEN16612>(0);
            Assert.Equal((2.0, 1.3, true), (s.GammaMA, s.GammaMv, s.ConsequenceClassCC0));
            // Order is psi0, psi1, psi2, each as summer ΔP, summer ΔT, winter ΔP, winter ΔT. Of
            // psi2, only summer ΔP is 0.3.
            Assert.Equal(new[] { 0.3, 0.3, 0.3, 0.3, 0.3, 0.3, 0.3, 0.3, 0.3, 0, 0, 0 }, new[] {
                s.Psi0ClimateSummerDeltaP, s.Psi0ClimateSummerDeltaT, s.Psi0ClimateWinterDeltaP, s.Psi0ClimateWinterDeltaT,
                s.Psi1ClimateSummerDeltaP, s.Psi1ClimateSummerDeltaT, s.Psi1ClimateWinterDeltaP, s.Psi1ClimateWinterDeltaT,
                s.Psi2ClimateSummerDeltaP, s.Psi2ClimateSummerDeltaT, s.Psi2ClimateWinterDeltaP, s.Psi2ClimateWinterDeltaT });
            Assert.IsType<StandardASTM1300>(astm.Out<Standard>(0));
            Assert.IsType<StandardASTM1300_24>(astm24.Out<Standard>(0));
        }

        // Materials in metric: MPa and 1/degC kept, kg/m^3 scaled by 1e-6, named values mapped; E1300-24 takes 1 or 8 per mille only.
        [Fact]
        public void MaterialsCarryTheirMetricInputs()
        {
            var doc = Doc(UnitSystem.Millimeters, 0);
            // The named-value indices 3, 1, 1, 2, 4 are glass type, surface treatment, prestress,
            // manufacturing process and edge type, in that order.
            var en = doc.Add(new MaterialEN16612GlassComponent(), "EN", 70000.0, 0.22, 70.0, 2500.0, 9e-6, 3, 1, 1, 2, 4);
            // Prestress 3 maps to FullyTempered, with probability of breakage 0.001 and psi
            // surface 1.5.
            var astm = doc.Add(new MaterialASTM1300GlassComponent(), "A16", 71700.0, 0.22, 2500.0, 9e-6, 3, 0.001, 1.5);
            // Nulls keep the defaults (E = 70000). Prestress 2 maps to HeatStrengthened, and
            // breakage input 1 means 1‰ = 0.001.
            var astm24 = doc.Add(new MaterialASTM1300_24GlassComponent(), "A24", null, null, null, null, 2, 1);
            // 5‰ is neither 1 nor 8, so there is an error and no output.
            var astm24Bad = doc.Add(new MaterialASTM1300_24GlassComponent(), "A24", null, null, null, null, 2, 5);
            var air = doc.Add(new MaterialAirComponent());
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 9.0, 0.49, 1070.0, 1e-4);
            doc.Solve();
            var g = en.Out<GlassMaterialEn16612>(0);
            Assert.Equal(("EN", 70000.0, 0.22, 70.0, 9e-6), (g.Name, g.ElasticModulus, g.Ni, g.CharacteristicStrength, g.AlfaThermalExpansion));
            // 2500 kg/m³ * 1e-6 = 0.0025.
            Assert.Equal(0.0025, g.Density, 12);
            Assert.Equal((GlassTypes.Patterned, SurfaceTreatments.SandBlasted, PrestressTypes.Thermally, ManufactoringProcesses.Vertical, GlassEdgeTypes.Polished),
                (g.GlassType, g.SurfaceTreatment, g.PrestressType, g.ManufactoringProcess, g.EdgeType));
            var a = astm.Out<GlassMaterialAstm>(0);
            Assert.Equal(("A16", 71700.0, GlassMaterialAstm.PrestressTypes.FullyTempered, 0.001, 1.5), (a.Name, a.ElasticModulus, a.PrestressType, a.ProbabilityOfBreakage, a.PsiSurface));
            var a24 = Assert.IsType<GlassMaterialAstm24>(astm24.Out<GlassMaterialAstm>(0));
            Assert.Equal((70000.0, GlassMaterialAstm.PrestressTypes.HeatStrengthened, 0.001), (a24.ElasticModulus, a24.PrestressType, a24.ProbabilityOfBreakage));
            Assert.Empty(astm24Bad.Out(0));
            Assert.Equal(new[] { "Probability of breakage, possible values are 1‰ or 8‰" }, astm24Bad.Errors());
            var gas = air.Out<AirMaterial>(0);
            Assert.Equal(("IdealGas 20°C", 0.003411), (gas.Name, gas.AlfaThermalExpansion));
            // 1.225 kg/m³ * 1e-6.
            Assert.Equal(1.225e-6, gas.Density, 15);
            var i = pvb.Out<InterlayerMaterial>(0);
            Assert.Equal(("PVB", 9.0, 0.49, 1e-4), (i.Name, i.ElasticModulusTension, i.Ni, i.AlfaThermalExpansion));
            Assert.Equal(1.07e-3, i.Density, 12);
        }

        // Glass Layer and Stratigraphy: layers in a centimetre document come out in mm, by material kind; the stratigraphy keeps their order.
        [Fact]
        public void GlassLayersInDocumentUnitsBuildAStratigraphy()
        {
            var doc = Doc(UnitSystem.Centimeters, 0);
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 9.0);
            var air = doc.Add(new MaterialAirComponent());
            // The thickness (second input) is in cm. The material is wired to input 0, so null
            // fills its slot.
            GH_Component Layer(GH_Component material, double cm) { var l = doc.Add(new LayerComponent(), null, cm); l.Wire(0, material); return l; }
            var layers = new[] { Layer(glass, 0.6), Layer(pvb, 0.076), Layer(glass, 0.8), Layer(air, 1.6), Layer(glass, 1.0) };
            // A string in the material input is not a material, so the layer reports an error and
            // gives no output.
            var bad = doc.Add(new LayerComponent(), "steel", 1.0);
            var stratigraphy = doc.Add(new StratigraphyComponent());
            foreach (var l in layers) stratigraphy.Wire(0, l);
            doc.Solve();
            // 0.6 cm = 6 mm, 0.076 cm = 0.76 mm, 1.6 cm = 16 mm
            Assert.Equal(new[] { 6, 0.76, 8, 16, 10 }, Thicknesses(stratigraphy));
            Assert.Equal(new[] { typeof(MonolithicGlass), typeof(Interlayer), typeof(MonolithicGlass), typeof(AirChamber), typeof(MonolithicGlass) },
                stratigraphy.Out<GlassPlateProperty>(0).Layers.Select(l => l.GetType()));
            Assert.Equal(new[] { "Not a valid material" }, bad.Errors());
            Assert.Empty(bad.Out(0));
        }

        // Stratigraphy rule: glass, then (interlayer | air) and glass in turn; "?" is not a layer (skipped with a warning).
        [Theory]
        [InlineData("GIGAG", "", "")]
        [InlineData("G?AG", "", "Invalid layer found in position 1.")]
        [InlineData("IG", "Stratigraphy cannot start with an interlayer.", "")]
        [InlineData("AG", "Invalid air chamber in position 0, expecting Glass.", "")]
        [InlineData("GIIG", "Invalid interlayer in position 2, expecting Glass.", "")]
        [InlineData("GAGG", "Invalid glass in position 3, expecting Interlayer or Air Chamber.", "")]
        [InlineData("GA", "Stratigraphy must end with a glass layer.", "")]
        public void StratigraphyEnforcesTheLayerOrder(string order, string error, string warning)
        {
            var doc = Doc(UnitSystem.Millimeters, 0);
            var glass = new GlassMaterialAstm("G", 70000, 0.22, 2.5e-3, 9e-6, GlassMaterialAstm.PrestressTypes.Annealed, 0.008, 1);
            // Layers are built directly rather than through components. "?" becomes a string, so
            // the stratigraphy gets a non-layer item.
            var layers = order.Select(c => c == 'G' ? new MonolithicGlass("", 6, glass)
                : c == 'I' ? new Interlayer("", 0.76, new InterlayerMaterial("PVB", 9, 0.49, 1e-3, 0))
                : c == 'A' ? new AirChamber("", 16, new AirMaterial("Air", 1.2e-6, 0.0034)) : (object)"not a layer").ToArray();
            // Wrapping in object[] passes the whole array as one list into input 0.
            var stratigraphy = doc.Add(new StratigraphyComponent(), new object[] { layers });
            doc.Solve();
            Assert.Equal(error == "" ? new string[0] : new[] { error }, stratigraphy.Errors());
            Assert.Equal(warning == "" ? new string[0] : new[] { warning }, stratigraphy.Warnings());
            // On error the output is null, so ?? 0 counts it as no layers. Otherwise "?" is the
            // only item dropped.
            Assert.Equal(error == "" ? order.Count(c => c != '?') : 0, stratigraphy.Out<GlassPlateProperty>(0)?.Count ?? 0);
        }

        // Stratigraphy Code: "6/16/44.2" = glass 6, gap 16, glass 4 + two 0.38 mm plies + glass 4 (the interlayer thickness input overrides 0.38).
        [Theory]
        [InlineData(0, null, new[] { 6, 16, 4, 0.76, 4 })]
        [InlineData(0, 0.5, new[] { 6, 16, 4, 1.0, 4 })]
        // Imperial: the code and the ply thickness are inches (1 in = 25.4 mm, 2 in = 50.8 mm, 2 x 0.015 in = 0.762 mm)
        [InlineData(1, 0.015, new[] { 25.4, 50.8, 25.4, 0.762, 25.4 })]
        public void StratigraphyCodeBuildsTheLayers(int system, double? ply, double[] mm)
        {
            var doc = Doc(system == 0 ? UnitSystem.Millimeters : UnitSystem.Inches, system);
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 9.0);
            var air = doc.Add(new MaterialAirComponent());
            // The ply thickness is input 4; inputs 1 to 3 are null and wired below. In "1/2/11.2",
            // "11.2" means glass 1, glass 1 and two plies.
            var code = doc.Add(new StratigraphyCodeComponent(), system == 0 ? "6/16/44.2" : "1/2/11.2", null, null, null, ply);
            code.Wire(1, glass); code.Wire(2, pvb); code.Wire(3, air);
            doc.Solve();
            Assert.Equal(new string[0], code.Errors());
            Assert.Equal(mm, Thicknesses(code));
            Assert.All(code.Out<GlassPlateProperty>(0).Layers, l => Assert.NotNull(l.LayerMaterial));
        }

        // Stratigraphy Code errors: a wrong material is reported and no stratigraphy with a missing material goes out.
        [Theory]
        [InlineData("a/16/6", "Invalid thichness value for monolithic glass: a")]
        [InlineData("6/0/6", "Invalid thichness value for gas: 0")]
        [InlineData("44.0", "Invalid number of interlayers: 0")]
        [InlineData("4a.2", "Invalid thichness value for glass: a")]
        [InlineData("44.2", "Invalid interlayer material")]
        public void StratigraphyCodeReportsBadInput(string text, string error)
        {
            var doc = Doc(UnitSystem.Millimeters, 0);
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 9.0);
            var air = doc.Add(new MaterialAirComponent());
            var code = doc.Add(new StratigraphyCodeComponent(), text);
            // For the interlayer-material case, the air material is wired into the interlayer
            // input.
            code.Wire(1, glass); code.Wire(2, error.Contains("material") ? air : pvb); code.Wire(3, air);
            doc.Solve();
            Assert.Equal(new[] { error }, code.Errors());
            Assert.Empty(code.Out(0));
        }

        // Stratigraphy Mesh: 6/16/6 = 28 mm = 2.8 cm in a centimetre document; the solid spans 0..2.8 (Back), -1.4..1.4 (Middle), -2.8..0 (Front)
        // on a flat mesh at z = 0 whose normal is +Z; the air gap leaves two solids of 0.6 cm each.
        [Theory]
        [InlineData(0, 0.0, 2.8)]
        [InlineData(1, -1.4, 1.4)]
        [InlineData(2, -2.8, 0.0)]
        public void StratigraphyMeshSpansTheTotalThickness(int position, double zMin, double zMax)
        {
            var doc = Doc(UnitSystem.Centimeters, 0);
            // The vertices are counter-clockwise seen from +Z, so the face normal is +Z, as the
            // expected spans assume.
            var mesh = new Mesh();
            mesh.Vertices.Add(0, 0, 0); mesh.Vertices.Add(10, 0, 0); mesh.Vertices.Add(10, 10, 0); mesh.Vertices.Add(0, 10, 0);
            mesh.Faces.AddFace(0, 1, 2, 3);
            var glass = doc.Add(new MaterialEN16612GlassComponent());
            var pvb = doc.Add(new MaterialInterlayerComponent(), "PVB", 9.0);
            var air = doc.Add(new MaterialAirComponent());
            var code = doc.Add(new StratigraphyCodeComponent(), "6/16/6");
            code.Wire(1, glass); code.Wire(2, pvb); code.Wire(3, air);
            // Input 2 is the position: 0 Back, 1 Middle, 2 Front. The stratigraphy is wired to
            // input 1.
            var solid = doc.Add(new StratigraphyMeshComponent(), mesh, null, position);
            solid.Wire(1, code);
            doc.Solve();
            var z = solid.Out<Mesh>(0).Vertices.Select(v => System.Math.Round(v.Z, 4)).Distinct().OrderBy(v => v).ToArray();
            // Four distinct heights: both faces of each 0.6 cm glass solid. The 1.6 cm air gap
            // adds none.
            Assert.Equal(new[] { zMin, zMin + 0.6, zMax - 0.6, zMax }.Select(v => System.Math.Round(v, 4)), z);
        }

        // Reference Temperatures: reference temperatures are absolute: 14 degF = -10 degC, 95 degF = 35 degC, 68 degF = 20 degC, and shown as such.
        [Fact]
        public void ReferenceTemperaturesConvertFromFahrenheit()
        {
            var doc = Doc(UnitSystem.Inches, 1);
            // Inputs are winter, summer and no-season, in °F.
            var temperatures = doc.Add(new ReferenceTemperaturesComponent(), 14.0, 95.0, 68.0);
            doc.Solve();
            var t = temperatures.Out<ReferenceTemperatures>(0);
            // No-season is rounded because (68 - 32) / 1.8 need not be exactly 20 in floating
            // point.
            Assert.Equal((-10f, 35f, 20f), (t.WinterTemperature, t.SummerTemperature, (float)System.Math.Round(t.NoSeasonTemperature, 4)));
            Assert.Equal("Reference temperatures\nWinter: -10 °C\nSummer: 35 °C\nNo season: 20 °C", t.ToString());
        }

        // Analysis Options: the deflection limit is in document units (2 cm = 20 mm) and must be positive; named values map to the enums.
        [Fact]
        public void AnalysisOptionsTakeTheDeflectionLimitInDocumentUnits()
        {
            var doc = Doc(UnitSystem.Centimeters, 0);
            // Thickness type 1 maps to MinimumEU and colour map 2 to Magma. The limit of 2 cm
            // becomes 20 mm.
            var options = doc.Add(new AnalysisOptionsComponent(), 1, 2, 2.0);
            // A limit of 0 is rejected; it must be strictly positive.
            var zero = doc.Add(new AnalysisOptionsComponent(), null, null, 0.0);
            doc.Solve();
            var o = options.Out<AnalysisOptions>(0);
            Assert.Equal((TypeOfThicknesses.MinimumEU, MeshColorMapComponent.ColorMapTheme.Magma, 20f, UnitsComponent.UnitsSystems.Metric),
                (o.TypeOfThickness, o.ResultsColorMap, o.DeflectionLimit, o.UnitsSystem));
            Assert.Equal(new[] { "Deflection limit must be a positive value." }, zero.Errors());
            Assert.Empty(zero.Out(0));
        }

        // Rule: UnitsConvert factors (1 in = 25.4 mm, 1 lbf = 4.4482216152605 N) and the power argument (2 = areas).
        [Fact]
        public void UnitsConvertUsesTheExactFactors()
        {
            Assert.Equal(304.8, U.Convert(1, U.LengthUnits.ft, U.LengthUnits.mm), 9);
            Assert.Equal(0.9144, U.Convert(1, U.LengthUnits.yd, U.LengthUnits.m), 9);
            // The power argument raises the factor: (1000 mm/m)² = 1e6 for areas.
            Assert.Equal(1e6, U.Convert(1, U.LengthUnits.m, U.LengthUnits.mm, 2), 6);
            Assert.Equal(645.16, U.Convert(1, U.LengthUnits.inch, U.LengthUnits.mm, 2), 9);
            Assert.Equal(4448.2216152605, U.Convert(1, U.ForceUnits.kip, U.ForceUnits.N), 9);
            Assert.Equal(2.5, U.Convert(2500, U.ForceUnits.N, U.ForceUnits.kN), 12);
            Assert.Equal(6894.75729, U.Convert(1, U.PressureUnits.psi, U.PressureUnits.Pa), 5);
            Assert.Equal(6.89475729, U.Convert(1, U.PressureUnits.ksi, U.PressureUnits.MPa), 8);
            Assert.Equal(47.880259, U.Convert(1, U.PressureUnits.psf, U.PressureUnits.Pa), 6);
            Assert.Equal(0.0015, U.Convert(1.5, U.PressureUnits.kPa, U.PressureUnits.MPa), 12);
            // 1 lbf/ft = 4.4482216 N / 304.8 mm; kN/m = N/mm
            Assert.Equal(0.014593903, U.Convert(1, U.ForceOverLengthUnits.lb_o_ft, U.ForceOverLengthUnits.N_o_mm), 9);
            Assert.Equal(3.0, U.Convert(3, U.ForceOverLengthUnits.kN_o_m, U.ForceOverLengthUnits.N_o_mm), 12);
            // temperatures are affine: C = (F - 32) / 1.8
            Assert.Equal(100, U.Convert(212, U.TemperatureUnits.Fahrenheit, U.TemperatureUnits.Celsius), 9);
            // -40 is the one value equal in both scales, which checks the offset as well as the
            // factor.
            Assert.Equal(-40, U.Convert(-40, U.TemperatureUnits.Celsius, U.TemperatureUnits.Fahrenheit), 9);
            Assert.Equal(32, U.Convert(0, U.TemperatureUnits.Celsius, U.TemperatureUnits.Fahrenheit), 9);
        }

        // Rule: G linear in temperature within a table, linear in log(duration) between the two tables, clamped outside.
        [Theory]
        // 1 s: G(30) = (10 + 2) / 2 = 6; 100 s: G(30) = 2.5; at 10 s log10 is halfway: 6 + (2.5 - 6) / 2 = 4.25
        [InlineData(10, 30, 4.25, 30)]
        // above 40 degC the end values: 2 and 1, halfway 1.5; the temperature comes back clamped to 40
        [InlineData(10, 50, 1.5, 40)]
        // shorter than the first table: the 1 s table alone; G(25) = 10 - 8 / 4 = 8
        [InlineData(0.1, 25, 8, 25)]
        // longer than the last table: the 100 s table alone; G(20) = 4
        [InlineData(1000, 20, 4, 20)]
        public void InterlayerShearModulusInterpolates(double duration, double temperature, double g, double clamped)
        {
            // The material has no shear tables until AddLoadDurationShearModules.
            var pvb = new InterlayerMaterial("PVB", 9, 0.49, 1e-3, 0);
            InterlayerMaterial.LoadDurationModules Table(double seconds, double g20, double g40)
            {
                var t = new InterlayerMaterial.LoadDurationModules { LoadDuration = seconds };
                // Temperatures are given descending and the tables longest-first. The expected
                // values hold only if the lookup does not depend on input order.
                t.AddTemperatures(new[] { 40.0, 20.0 }, new[] { g40, g20 });
                return t;
            }
            pvb.AddLoadDurationShearModules(new() { Table(100, 4, 1), Table(1, 10, 2) });
            // The temperature is passed by ref and comes back clamped to the table range.
            Assert.Equal(g, pvb.GetShearModule(duration, ref temperature), 9);
            Assert.Equal(clamped, temperature, 9);
        }
    }
}
