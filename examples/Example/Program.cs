// The host's part, as Grasshopper does it: loads the plug-in, builds one definition, clicks the buttons and prints the outputs.
using System.Drawing;
using GlassHopper;
using GlassHopper.Attributes;
using GlassHopper.Components;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

internal static class Program
{
    /// <summary>
    /// This is the one shared document. Add places every component in it, and Main solves it, waits
    /// on it and lists its components, so every helper works on this instance.
    /// </summary>
    private static readonly GH_Document Doc = new GH_Document();

    private static int Main(string[] args)
    {
        var info = new GlassHopperInfo();
        Console.WriteLine($"Plug-in: {info.Name} {info.Id}, load: {new GlassHopperLoader().PriorityLoad()}");
        // The pane below is drawn in millimetres, and the job text says 1000 x 2000 mm. The model
        // units are set to match before any solution runs.
        RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Millimeters;
        Instances.DocumentServer.AddDocument(Doc);

        // The corners run counter-clockwise seen from +Z, giving a 1000 by 2000 rectangle in the
        // world XY plane. The last argument is the tolerance.
        var pane = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 2000, 0), new Point3d(0, 2000, 0), 0.01);
        // The four edges follow the same outline in the same order, each starting where the
        // previous one ends.
        var edges = new object[] { Edge(0, 0, 1000, 0), Edge(1000, 0, 1000, 2000), Edge(1000, 2000, 0, 2000), Edge(0, 2000, 0, 0) };

        var units = Add(new UnitsComponent());
        // The credentials come from the environment variables when they are set, and otherwise
        // from the fixed example values.
        var auth = Add(new AuthComponentV2(), Environment.GetEnvironmentVariable("GLASSHOPPER_EMAIL") ?? "designer@glasshopper.test", Environment.GetEnvironmentVariable("GLASSHOPPER_PASSWORD") ?? "glasshopper");
        var standard = Add(new StandardEN16612Component());
        var glass = Add(new MaterialEN16612GlassComponent());
        var interlayer = Add(new MaterialInterlayerComponent(), "PVB", 9.0);
        // The null leaves input 0 unset so it can be wired below. The thicknesses 6, 0.76 and 6
        // match the build-up named in the job description.
        var glassOut = Add(new LayerComponent(), null, 6.0);
        var pvb = Add(new LayerComponent(), null, 0.76);
        var glassIn = Add(new LayerComponent(), null, 6.0);
        // Both glass layers take the same glass material output, and the middle layer takes the
        // interlayer.
        Wire(glass, 0, glassOut, 0); Wire(interlayer, 0, pvb, 0); Wire(glass, 0, glassIn, 0);
        var stratigraphy = Add(new StratigraphyComponent());
        // Each AddSource appends, so the stratigraphy input gets its three sources in this order:
        // outer glass, interlayer, inner glass.
        Wire(glassOut, 0, stratigraphy, 0); Wire(pvb, 0, stratigraphy, 0); Wire(glassIn, 0, stratigraphy, 0);
        var selfWeight = Add(new LoadSelfWeightComponent());
        var wind = Add(new LoadWindComponent(), 1.2);
        // The two combinations differ only in their second value, 1.5 here and 1.0 below. Inputs
        // 15 and 16 then give each one a name and the integer 1 or 2.
        var uls = Add(new LoadCombinationComponent(), 1.0, 1.5);
        uls.Params.Input[15].SetPersistentData("ULS wind");
        uls.Params.Input[16].SetPersistentData(1);
        var sls = Add(new LoadCombinationComponent(), 1.0, 1.0);
        sls.Params.Input[15].SetPersistentData("SLS wind");
        sls.Params.Input[16].SetPersistentData(2);
        var mesh = Add(new QuadMeshRhinoComponent(), pane, 100.0);
        // Inputs 0 and 1 are skipped here. Input 1 gets the four edges on the next line, and input
        // 0 is wired from the mesh.
        var restraints = Add(new EdgeRestraintByTypeComponent(), null, null, 1, 1.0);
        restraints.Params.Input[1].SetPersistentData(edges);
        Wire(mesh, 0, restraints, 0);
        var temperatures = Add(new ReferenceTemperaturesComponent(), 5.0, 35.0, 20.0);
        var options = Add(new AnalysisOptionsComponent());
        var job = Add(new GlassJobComponent(), "Example pane", "1000 x 2000 mm laminated 6/0.76/6");
        var analysis = Add(new GlassAnalysisComponentV2());
        // Inputs 4 and 5 each receive two sources (both loads, both combinations), and input 7 is
        // left unconnected.
        Wire(mesh, 0, analysis, 0); Wire(standard, 0, analysis, 1); Wire(stratigraphy, 0, analysis, 2); Wire(restraints, 0, analysis, 3);
        Wire(selfWeight, 0, analysis, 4); Wire(wind, 0, analysis, 4); Wire(uls, 0, analysis, 5); Wire(sls, 0, analysis, 5);
        Wire(job, 0, analysis, 6); Wire(temperatures, 0, analysis, 8); Wire(options, 0, analysis, 9);
        var results = Add(new ResultExtractorComponent());
        // The extractors read output 1 of the analysis, not output 0.
        Wire(analysis, 1, results, 0); Wire(mesh, 0, results, 1);
        var checks = Add(new ResultCheckExtractorComponent());
        Wire(analysis, 1, checks, 0); Wire(stratigraphy, 0, checks, 1); Wire(uls, 0, checks, 2); Wire(sls, 0, checks, 2);
        var report = Add(new GlassReportComponent(), null, Path.GetTempPath());
        Wire(job, 0, report, 0);

        // The first solution runs before any button is pressed.
        Doc.NewSolution(false);
        // Sign-in is clicked first, and the analysis is clicked only once the document goes idle
        // or 30 s pass.
        Click(auth);
        Doc.WaitIdle(30000, 1000);
        Click(analysis);
        WaitFor(analysis, "Analysis Ready", "Analysis Failed");
        // The report is clicked only after the analysis shows a final message, reports an error or
        // times out.
        Click(report);
        WaitFor(report, "Report Ready", "Report Failed");

        foreach (var obj in Doc.Objects.OfType<GH_Component>())
            Print(obj);
        // The exit code is 0 only for "Analysis Ready". A failure message, an error or a timeout
        // gives 1.
        return analysis.Message == "Analysis Ready" ? 0 : 1;
    }

    private static LineCurve Edge(double x0, double y0, double x1, double y1) => new LineCurve(new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0)));

    /// <summary>Places a component with the given input values (null keeps the default) in the document.</summary>
    private static T Add<T>(T component, params object[] inputs) where T : GH_Component
    {
        // Value i goes to input i, so a null leaves that input at its default while later values
        // keep their positions.
        for (int i = 0; i < inputs.Length; i++)
            if (inputs[i] != null)
                component.Params.Input[i].SetPersistentData(inputs[i]);
        Doc.AddObject(component, false);
        return component;
    }

    /// <summary>
    /// AddSource adds a source rather than replacing one, so wiring the same input twice leaves it
    /// with both upstream outputs.
    /// </summary>
    private static void Wire(GH_Component from, int output, GH_Component to, int input) => to.Params.Input[input].AddSource(from.Params.Output[output]);

    private static void Click(GH_Component component)
    {
        // The layout is computed first so that Bounds is current for a component that has never
        // been drawn.
        component.Attributes.PerformLayout();
        var bounds = component.Attributes.Bounds;
        Console.WriteLine($"Click \"{component.Name}\"");
        // The press lands at the horizontal centre, 11 units above the bottom edge; for example,
        // bounds X 0, width 120 and bottom 80 give the point (60, 69).
        component.Attributes.RespondToMouseDown(Instances.ActiveCanvas, new GH_CanvasMouseEvent(new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 11)));
    }

    /// <summary>Waits until the component shows one of the messages, or an error.</summary>
    private static void WaitFor(GH_Component component, params string[] messages)
    {
        // This polls every 100 ms until a listed message appears, any error is reported or 120 s
        // pass. A timeout returns without any notice.
        var end = DateTime.Now.AddSeconds(120);
        while (!messages.Contains(component.Message) && !component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Any() && DateTime.Now < end)
            Thread.Sleep(100);
        // The wait for the document to settle comes before the next click or the final printout.
        Doc.WaitIdle(30000, 1000);
    }

    private static void Print(GH_Component component)
    {
        // The message is shown in brackets only when it is non-empty.
        Console.WriteLine($"== {component.Name}{(string.IsNullOrEmpty(component.Message) ? "" : $" [{component.Message}]")}");
        foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
            foreach (var message in component.RuntimeMessages(level))
                Console.WriteLine($"   {level}: {message}");
        foreach (var output in component.Params.Output)
        {
            // A wrapped object prints its inner value, and a null item prints as "null".
            var values = output.VolatileData.Select(v => (v is Grasshopper.Kernel.Types.GH_ObjectWrapper w ? w.Value : v)?.ToString() ?? "null").ToList();
            // More than six values are cut to the first six plus a count; for example, 10 values
            // print six and then "... (10 items)".
            var shown = values.Count > 6 ? values.Take(6).Append($"... ({values.Count} items)") : values;
            Console.WriteLine($"   {output.Name}: {string.Join(" | ", shown)}");
        }
    }
}
