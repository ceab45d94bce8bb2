// The load components, placed in a document of the host stand-in, wired and solved.
using Galreren.Model.FiniteElementAnalysis;
using Galreren.Model.LoadCases;
using Galreren.Model.Loads;
using GlassHopper.Components;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace GlassHopper.Tests
{
    /// <summary>
    /// Each test builds a fresh document through Doc, adds load components with their inputs given
    /// by position (null leaves an input at its default), solves it, and reads the typed outputs.
    /// The outputs are checked against values converted by hand to N, mm, s and MPa.
    /// </summary>
    public class LoadsTests
    {
        /// <summary>A new document with a solved Units component (0 Metric, 1 Imperial) placed first.</summary>
        internal static GH_Document Doc(int system = 0, UnitSystem units = UnitSystem.Millimeters)
        {
            // The Rhino document unit fixes how geometric inputs are read: Pane(1, 2) in a metre
            // document is the same pane as Pane() in a millimetre one.
            var doc = Host.NewDocument(units);
            // The Units component is solved here, before any load component is added, so the unit
            // system it sets is in place when they solve. Calling Doc again starts a new document
            // with its own system.
            doc.Add(new UnitsComponent(), system);
            doc.Solve();
            return doc;
        }

        /// <summary>
        /// A flat rectangle in plane XY from (0, 0) to (w, h), built with tolerance 0.01 in
        /// document units.
        /// </summary>
        internal static Brep Pane(double w = 1000, double h = 2000) =>
            Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(w, 0, 0), new Point3d(w, h, 0), new Point3d(0, h, 0), 0.01);

        [Fact]
        public void SelfWeightConvertsAccelerationAndCapsDurationAtFiftyYears()
        {
            var doc = Doc();
            var byDefault = doc.Add(new LoadSelfWeightComponent());
            // Inputs in order: gravity direction, acceleration, duration in seconds; 2e9 s is just
            // above 50 years (1.5768e9 s), so the cap is hit.
            var set = doc.Add(new LoadSelfWeightComponent(), new Vector3d(1, 0, 0), 9.81, 2e9);
            doc.Solve();
            // default: -Z, 9806.65 mm/s², 50 years = 50*365*86400 = 1.5768e9 s, no warning
            var g = byDefault.Out<GravityLoad>(0);
            Assert.Equal(("Self Weight", 9806.65, -1.0, 1.5768e9), (g.LoadCase.Name, g.Acceleration, g.GravityVersor.Z, g.LoadCase.LoadDuration));
            Assert.Empty(byDefault.Warnings());
            // 9.81 m/s² = 9810 mm/s²; 2e9 s is cut to 1.5768e9 s with the warning
            var s = set.Out<GravityLoad>(0);
            // Compared to 6 decimals because 9.81 * 1000 is not exact in floating point.
            Assert.Equal(9810, s.Acceleration, 6);
            Assert.Equal((1.0, 1.5768e9), (s.GravityVersor.X, s.LoadCase.LoadDuration));
            Assert.Contains("Duration max value is 50 years", Assert.Single(set.Warnings()));

            doc = Doc(1, UnitSystem.Feet);
            // In an Imperial feet document the acceleration is in ft/s²: 32.174 * 304.8 =
            // 9806.6352 mm/s², close to standard gravity.
            set = doc.Add(new LoadSelfWeightComponent(), null, 32.174);
            doc.Solve();
            Assert.Equal(32.174 * 304.8, set.Out<GravityLoad>(0).Acceleration, 6); // ft/s² -> mm/s²
        }

        [Theory]
        [InlineData(0, 1.2, 0.0012)]               // 1.2 kPa = 0.0012 N/mm²
        [InlineData(1, 25.0, 0.00119700647)]       // 25 psf * 47.880259 Pa/psf = 1197.00647 Pa
        public void SnowGivesProjectedPressureInNewtonPerSquareMillimetre(int system, double value, double expected)
        {
            // Each system is paired with a document unit it expects (mm for Metric, inches for
            // Imperial), so no mismatch warning is raised.
            var doc = Doc(system, system == 0 ? UnitSystem.Millimeters : UnitSystem.Inches);
            var snow = doc.Add(new LoadSnowComponent(), null, value);
            doc.Solve();
            var load = snow.Out<ProjectedLoad>(0);
            Assert.Equal(expected, load.P, 10);
            // The snow duration is 21 days: 21 * 86400 = 1,814,400 s.
            Assert.Equal(("Snow", -1.0, 21 * 86400.0), (load.LoadCase.Name, load.GravityVersor.Z, load.LoadCase.LoadDuration));
        }

        [Fact]
        public void WindGivesOneLoadPerNonZeroFacePressureSignedByPressureOrSuction()
        {
            var doc = Doc();
            // Inputs: exterior pressure and interior pressure in kPa, then 0 for pressure or 1 for
            // suction. The suction case has a zero interior value, so it gives a single load.
            var pressure = doc.Add(new LoadWindComponent(), 1.0, 0.5, 0);
            var suction = doc.Add(new LoadWindComponent(), 1.0, 0.0, 1);
            doc.Solve();
            // pressure pushes from outside (negative), suction pulls (positive); 1 kPa = 0.001 N/mm²
            var p = pressure.Out(0).Cast<UniformNormalAreaLoad>().ToList();
            Assert.Equal(new[] { (-0.001, Side.Exterior), (-0.0005, Side.Interior) }, p.Select(l => (Math.Round(l.Pressure, 12), l.FaceSide)));
            Assert.All(p, l => Assert.Equal(("Wind Pressure", 3.0), (l.LoadCase.Name, l.LoadCase.LoadDuration)));
            var s = Assert.IsType<UniformNormalAreaLoad>(Assert.Single(suction.Out(0)));
            Assert.Equal((0.001, Side.Exterior, "Wind Suction"), (Math.Round(s.Pressure, 12), s.FaceSide, s.LoadCase.Name));
        }

        [Fact]
        public void PointLoadSpreadsTheForceOnTheAreaAroundThePointOnThePane()
        {
            var doc = Doc();
            // The point lies 10 mm above the pane, yet the loaded square comes out on the pane at
            // z = 0. Inputs after the force: an unset input, then height and width of the loaded
            // area.
            var normal = doc.Add(new LoadConcentratedComponent(), Pane(), new Point3d(500, 1000, 10), 1.0, null, 100.0, 100.0);
            // The orientation (0, 0, 1) passes the check that PointLoadReportsBadInput shows
            // failing for (0, 0, -1). Load case index 1 gives the case named "Point load 2".
            var oriented = doc.Add(new LoadConcentratedComponent(), Pane(), new Point3d(500, 1000, 0), 1.0, null, 100.0, 200.0, new Vector3d(0, 0, 1), 1);
            doc.Solve();
            // 1 kN on 100 x 100 mm = 1000 N / 10000 mm² = 0.1 N/mm², on the square 450..550 x 950..1050 of the pane
            var load = normal.Out<NormalAreaLoad>(0);
            Assert.Equal(("Point load 1", 0.1, 30.0), (load.LoadCase.Name, Math.Round(load.Pressure, 12), load.LoadCase.LoadDuration));
            var pts = load.Shape.Fill.Points;
            Assert.Equal((450.0, 550.0, 950.0, 1050.0, 0.0), (pts.Min(p => p.X), pts.Max(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.Y), pts.Max(p => Math.Abs(p.Z))));
            Assert.NotEmpty(normal.Out(1));
            // with an orientation: AreaLoad along it, 1000 N / (200 x 100 mm) = 0.05 N/mm², load case 2
            var area = oriented.Out<AreaLoad>(0);
            // Along the orientation the pressure goes to P3 and P1 stays zero: 1000 N / (100 *
            // 200) mm² = 0.05 N/mm².
            Assert.Equal(("Point load 2", 0.0, 0.05), (area.LoadCase.Name, area.P1, Math.Round(area.P3, 12)));

            // imperial: 200 lbf on 4 x 4 in = 889.644 N / 10322.56 mm² = 0.0861845 N/mm²
            doc = Doc(1, UnitSystem.Inches);
            // A 40 x 80 in pane with the point at its centre; force in lbf, area sides in inches.
            normal = doc.Add(new LoadConcentratedComponent(), Pane(40, 80), new Point3d(20, 40, 0), 200.0, null, 4.0, 4.0);
            doc.Solve();
            Assert.Equal(0.0861845, normal.Out<NormalAreaLoad>(0).Pressure, 7);

            // metres: 1 kN on 0.1 x 0.1 m, the point 3 cm off the pane
            doc = Doc(0, UnitSystem.Meters);
            // The point is 0.03 m = 30 mm off the pane, and the same 0.1 N/mm² as the millimetre
            // case comes out.
            normal = doc.Add(new LoadConcentratedComponent(), Pane(1, 2), new Point3d(0.5, 1, 0.03), 1.0, null, 0.1, 0.1);
            doc.Solve();
            Assert.Empty(normal.Errors());
            Assert.Equal(0.1, normal.Out<NormalAreaLoad>(0).Pressure, 12);
        }

        [Theory]
        [InlineData(40.0, 100.0, null, 0, "Unsupported area height. Must be greater or equal to 50 mm.")]
        [InlineData(100.0, 40.0, null, 0, "Unsupported area width. Must be greater or equal to 50 mm.")]
        [InlineData(100.0, 100.0, null, 2, "Load case index invalid. Choose between 1 or 2'.")]
        [InlineData(100.0, 100.0, -1.0, 0, "The orientation must be consistent with the glass normal (orientation•normal > 0). You have to use the Value parameter to change the side to which the force is applied.")]
        public void PointLoadReportsBadInput(double height, double width, double? z, int loadCase, string error)
        {
            var doc = Doc();
            // A null z leaves the orientation unset; otherwise it is (0, 0, z). The last input is
            // the load case index, 2 being out of range.
            var c = doc.Add(new LoadConcentratedComponent(), Pane(), new Point3d(500, 1000, 0), 1.0, null, height, width, z.HasValue ? (object)new Vector3d(0, 0, z.Value) : null, loadCase);
            doc.Solve();
            Assert.Equal(error, Assert.Single(c.Errors()));
            // On any of these errors the component sends out no load.
            Assert.Empty(c.Out(0));
        }

        [Fact]
        public void BarrierLoadsA50MillimetreBandAtTheHeight()
        {
            var doc = Doc();
            // a vertical pane 1000 wide, 2000 high (plane XZ, normal along Y)
            var pane = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 0, 2000), new Point3d(0, 0, 2000), 0.01);
            // Inputs: pane, line load in kN/m, an unset input, height of the band in document
            // units. 3000 mm lies above the 2000 mm pane, so there is no area to load.
            var barrier = doc.Add(new BarrierLoadComponent(), pane, 1.0, null, 1000.0);
            var above = doc.Add(new BarrierLoadComponent(), pane, 1.0, null, 3000.0);
            var badCase = doc.Add(new BarrierLoadComponent(), pane, 1.0, null, 1000.0, null, 2);
            doc.Solve();
            Assert.Equal("Can't process area", Assert.Single(above.Errors()));
            Assert.Equal("Load case index invalid. Choose between 1 or 2'.", Assert.Single(badCase.Errors()));
            // 1 kN/m = 1 N/mm on a 50 mm band: 0.02 N/mm², band z 975..1025 across the width
            var load = barrier.Out<AreaLoad>(0);
            var pts = load.Shape.Fill.Points;
            Assert.Equal((975.0, 1025.0, 0.0, 1000.0), (pts.Min(p => p.Z), pts.Max(p => p.Z), pts.Min(p => p.X), pts.Max(p => p.X)));
            // Only the size of P2 is checked, not its sign.
            Assert.Equal(0.02, Math.Abs(load.P2), 12);
            Assert.Equal(("Barrier 1", 30.0), (load.LoadCase.Name, load.LoadCase.LoadDuration));
        }

        [Fact]
        public void ClimateLoadsPairEachSeasonWithProductionInBaseUnits()
        {
            var doc = Doc();
            // Inputs in order: winter, summer and production values. Summer 1000 m gives 1e6 mm,
            // winter 100 m gives 1e5 mm, production 200 m gives 2e5 mm.
            var altitude = doc.Add(new ClimateAltitudeComponent(), 100.0, 1000.0, 200.0);
            // The summer pressure of 101 kPa equals the production value, so only the winter load
            // is made.
            var pressure = doc.Add(new ClimatePressureComponent(), 103.0, 101.0, 101.0);
            // Only winter and summer are given; the production temperature stays at 0, which the
            // output pairs carry as 0.0.
            var temperature = doc.Add(new ClimateTemperatureComponent(), -20.0, 15.0);
            doc.Solve();
            // altitude m -> mm; a season equal to production gives no load; pressure kPa -> MPa; temperature °C as is
            Assert.Equal(new[] { ("Altitude Summer", 1e6, 2e5), ("Altitude Winter", 1e5, 2e5) }, Climate(altitude));
            Assert.Equal(new[] { ("Pressure Winter", 0.103, 0.101) }, Climate(pressure));
            Assert.Equal(new[] { ("Temperature Summer", 15.0, 0.0), ("Temperature Winter", -20.0, 0.0) }, Climate(temperature));
            // Altitude lasts 50 years (1.5768e9 s), pressure 8 hours (8 * 3600 = 28800 s).
            Assert.Equal(1.5768e9, ((ClimateLoad)altitude.Out(0)[0]).LoadCase.LoadDuration);
            Assert.Equal(28800.0, ((ClimateLoad)pressure.Out(0)[0]).LoadCase.LoadDuration);

            // imperial: ft -> mm; psf -> MPa (2151 psf * 47.880259 Pa/psf = 102990.437 Pa); a temperature difference of 18 °F is 10 °C (no 32 °F offset)
            doc = Doc(1, UnitSystem.Inches);
            // Winter altitude 0 equals production 0, so only summer is loaded: 1000 ft * 304.8 =
            // 304800 mm.
            altitude = doc.Add(new ClimateAltitudeComponent(), 0.0, 1000.0, 0.0);
            // The production value gives 2109 psf * 47.880259 = 100979.466 Pa = 0.100979466 MPa.
            pressure = doc.Add(new ClimatePressureComponent(), 2151.0, 2109.0, 2109.0);
            temperature = doc.Add(new ClimateTemperatureComponent(), 0.0, 18.0);
            doc.Solve();
            Assert.Equal(new[] { ("Altitude Summer", 304800.0, 0.0) }, Climate(altitude));
            Assert.Equal(new[] { ("Pressure Winter", 0.102990437, 0.100979466) }, Climate(pressure));
            Assert.Equal(new[] { ("Temperature Summer", 10.0, 0.0) }, Climate(temperature));
        }

        /// <summary>
        /// Rounding to 9 decimals lets the tuples be compared exactly despite floating-point
        /// conversion error.
        /// </summary>
        static IEnumerable<(string, double, double)> Climate(GH_Component c) =>
            c.Out(0).Cast<ClimateLoad>().Select(l => (l.LoadCase.Name, Math.Round(l.Value, 9), Math.Round(l.ProductionValue, 9)));
    }
}
