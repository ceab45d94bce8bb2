/*
 * A Grasshopper component builds an analysis input from a quad mesh and the other inputs
 * (standard, stratigraphy, restraints, loads, combinations, job reference, spacers, reference
 * temperatures and options). It scales coordinates by a document-to-metre factor, validates
 * everything and posts the input as JSON to a remote analysis route. The work runs as a state
 * machine held in _status: the Run button moves IDLE to RUNNING, the RUNNING solve builds and
 * checks the input and starts SendAnalysis, WAITING solves animate a progress message, and
 * completion sets READY so the next solve deserialises and outputs the result before returning to
 * IDLE. SendAnalysis and WaitingUpdate run asynchronously and trigger new solutions through
 * ExpireSolution, sharing _status and the response fields with SolveInstance. Write and Read
 * persist the last input and result JSON, so a reopened document shows the stored result again
 * without sending a new request.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;
using GlassHopper.Converter;
using GlassHopper.Utilities;
using Galreren.Utilities.Units;
using Galreren.Model.Standards;
using Galreren.Model.Materials;
using Grasshopper.Kernel.Geometry;
using Galreren.Geometry;
using Galreren.Model.Combinations;
using Galreren.Model.Restrains;
using Galreren.Model.Loads;
using Rhino.Geometry.Intersect;
using Galreren.Geometry.Meshes;
using Galreren.Model.Elements;
using Galreren.Model.Analyses;
using Galreren.Model.Results;
using Galreren.Model.Sections.Glass;
using Galreren.Model.LoadCases;
using Galreren.Geometry.Collections;
using GlassHopper.Definitions;
using GlassHopper.Attributes;
using Galreren.Model.JsonConverter;
using GlassHopper.Extensions;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;
using Newtonsoft.Json;
using TypeNameHandling = Newtonsoft.Json.TypeNameHandling;
using ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling;
using Grasshopper.Kernel.Attributes;
using Galreren.Model;
using Galreren.Model.Raw.Result;
using System.Net.Http;
using GlassHopper.Helpers;
using System.Threading.Tasks;

namespace GlassHopper.Components
{
    /// <summary>
    /// Holds the state of one analysis run between solutions; RunButtonPressed ignores presses
    /// while RUNNING or WAITING, so at most one request is started per run.
    /// </summary>
    public class GlassAnalysisComponent : GH_Component
    {

        /// <summary>
        /// Passed to HttpClientFactory.PostAsync as its timeout argument, in seconds: 600 s is ten
        /// minutes.
        /// </summary>
        public const int AnalysisTimeOutInSeconds = 600;
        /// <summary>
        /// The category name is taken from the loader's category table at the ANALYSIS key.
        /// </summary>
        public GlassAnalysisComponent() : base("Glass Analysis", "GA", "Runs the analysis on the glass", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes with a one-button layout; the button's press is the
            // only thing that starts a run, since SolveInstance does nothing while IDLE.
            m_attributes = new ComponentOneButtonAttributes(this, "Run");
            ((ComponentOneButtonAttributes)m_attributes).ButtonPressed += () => RunButtonPressed();
        }

        /// <summary>
        /// IDLE does nothing; RUNNING gathers and validates inputs on the next solve; WAITING means
        /// a request is in flight and solves only animate the message; READY means a response is
        /// stored and the next solve writes the outputs. IDLE is the default value, so a new
        /// component starts idle.
        /// </summary>
        private enum ExecutionStatus
        {
            IDLE,
            RUNNING,
            WAITING,
            READY
        };

        /// <summary>
        /// Input indices read by SolveInstance; their order must match the order of the
        /// Add…Parameter calls in RegisterInputParams, because each value is cast to int and used
        /// as the parameter index.
        /// </summary>
        private enum ParamsIdx
        {
            MESH,
            STANDARD,
            STRATIGRAPHY,
            RESTRAIN,
            LOAD,
            COMBINATION,
            GLASS_MODEL,
            SPACER,
            REFERENCE_TEMPERATURES,
            ANALYSIS_OPTIONS
        };

        /// <summary>
        /// Written by SolveInstance and RunButtonPressed on the solution side and by the
        /// SendAnalysis and WaitingUpdate continuations, which take _lockObj while changing it.
        /// </summary>
        ExecutionStatus _status;

        /// <summary>
        /// Input assembled by the latest RUNNING solve; sent on output 2 when a result is ready and
        /// serialised by Write.
        /// </summary>
        GlassAnalysisInput _glassModelData;

        /// <summary>
        /// Guards the status changes and ExpireSolution calls made from the asynchronous
        /// continuations.
        /// </summary>
        readonly object _lockObj = new object();

        /// <summary>
        /// HTTP status code of the last response, or 0 after an exception; it starts at 400
        /// (BadRequest), outside the 200–299 success range.
        /// </summary>
        int _responseStatus = (int)System.Net.HttpStatusCode.BadRequest;
        /// <summary>
        /// Body of a non-success response or the exception text, printed on output 0 after the
        /// status code.
        /// </summary>
        string _responseMessage = "";
        /// <summary>
        /// Body of a successful response: the JSON deserialised in the READY branch and persisted
        /// by Write.
        /// </summary>
        string _analysisJsonResult = "";

        /// <summary>
        /// Decides how many dots the waiting message shows; WaitingUpdate cycles it through 1, 2,
        /// 3, 0.
        /// </summary>
        int _waitingCounter = 1;
        /// <summary>
        /// Only Spacers and Analysis options are optional; if any other input is empty, its GetData
        /// call fails and the RUNNING solve returns early.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Quad Mesh", "QM", "The quad mesh representing the glass", GH_ParamAccess.item);
            pManager.AddGenericParameter("Standard", "S", "Standard being used for validation", GH_ParamAccess.item);
            pManager.AddGenericParameter("Stratigraphy", "S", "Stratigraphy of glass layers", GH_ParamAccess.item);
            pManager.AddGenericParameter("Restraints", "R", "Restraints applied to the glass", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads to use durig analysis", GH_ParamAccess.list);
            pManager.AddGenericParameter("Combinations", "C", "Load combinations", GH_ParamAccess.list);
            pManager.AddGenericParameter("Glass Model Reference", "G", "Reference of glass model data in https://apps.example/", GH_ParamAccess.item);
            var spacersIdx = pManager.AddGenericParameter("Spacers", "SP", "Glazing spacers placed between glass panes in insulating glass units (IGUs)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reference temperatures", "T", "Reference temperatures used for bonding stiffness calculation", GH_ParamAccess.item);
            var analysisOptionsIdx = pManager.AddGenericParameter("Analysis options", "O", "The created analysis options", GH_ParamAccess.item);

            pManager[spacersIdx].Optional = true;
            pManager[analysisOptionsIdx].Optional = true;
        }

        /// <summary>
        /// Output indices 0, 1 and 2 are the ones written by DA.SetData in the READY branch of
        /// SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Response", "R", "API Response", GH_ParamAccess.item);
            pManager.AddGenericParameter("Analysis Results", "A", "Object representing the results of the analysis", GH_ParamAccess.item);
            pManager.AddGenericParameter("Glass Model Data", "G", "Object collecting glass model data", GH_ParamAccess.item);

        }

        /// <summary>
        /// Returns true when a limit is exceeded, after adding an error and setting IDLE. It
        /// returns false when every count is within its limit, and also at once when AuthComponent
        /// reports the auth method this line compares against, which skips every check. The checks
        /// run in order (combinations, surface vertices, volume vertices, layers, air chambers),
        /// and the first one exceeded stops the check. Example: 3000 surface vertices with 13
        /// layers give 3000 × 14 = 42000 volume vertices, more than 40000, so this input fails on
        /// the volume check even though 13 layers is allowed.
        /// </summary>
        bool CheckAreLimitsMet(int vertices2dCount, int layersCount, int combinationsCount, int airChanbersCount)
        {
            if (AuthComponent.GetAuthMethod() == AuthComponent.AuthMethods.GALREREN)
                return false;

            string msg = "Analysis limits.";

            // Combinations Limit
            int combinationLimit = 40;
            if (combinationsCount > combinationLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{msg} The maximum number of combinations has been exceeded, {combinationsCount} greater than {combinationLimit}.");
                _status = ExecutionStatus.IDLE;
                return true;
            }

            // Vertices Surface Limit
            int vertices2dLimit = 10000;
            if (vertices2dCount > vertices2dLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{msg} The maximum number of surface mesh vertices has been exceeded, {vertices2dCount} greater than {vertices2dLimit}.");
                _status = ExecutionStatus.IDLE;
                return true;
            }

            // Vertices Volume Limit
            int vertices3dLimit = 40000;
            // Volume vertex count is one copy of the surface vertices per layer plus one: for
            // example 2500 vertices and 3 layers give 2500 × 4 = 10000.
            int vertices3dCount = vertices2dCount * (layersCount + 1);
            if (vertices3dCount > vertices3dLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{msg} The maximum number of volume mesh vertices has been exceeded, {vertices3dCount} greater than {vertices3dLimit}.");
                _status = ExecutionStatus.IDLE;
                return true;
            }

            // Layers Limit
            int layersLimit = 13;
            if (layersCount > layersLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{msg} The maximum number of layers has been exceeded, {layersCount} greater than {layersLimit}.");
                _status = ExecutionStatus.IDLE;
                return true;
            }

            // Air Chambers Limit
            int airChambersLimit = 3;
            if (airChanbersCount > airChambersLimit)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{msg} The maximum number of air chambers has been exceeded, {airChanbersCount} greater than {airChambersLimit}.");
                _status = ExecutionStatus.IDLE;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispatches on _status; every branch is reached through a solution requested by the
        /// button or by an async continuation. Any exception thrown while reading or building data
        /// is caught at the end, reported, and returns the component to IDLE.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // Nothing runs until the Run button sets RUNNING, so ordinary input changes do not
                // send a request.
                if (_status == ExecutionStatus.IDLE)
                    return;

                // WaitingUpdate is started without being awaited. After 500 ms it requests another
                // solution, which comes back here, so this loop repeats until the status leaves
                // WAITING.
                if (_status == ExecutionStatus.WAITING)
                {
                    WaitingUpdate();
                    return;
                }

                if (_status == ExecutionStatus.READY)
                {
                    // Only 2xx responses are deserialised; any other code, including 0 after an
                    // exception, is printed on output 0 together with the stored message.
                    if (_responseStatus >= 200 && _responseStatus < 300)
                    {
                        // Auto type-name handling lets Json.NET restore derived types from "$type"
                        // entries where a base type is declared; the two converters handle the
                        // float displacement and tensor results.
                        JsonSerializerSettings settings = new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        };
                        settings.Converters.Add(new ResultDisplacementJsonConverter<float>());
                        settings.Converters.Add(new ResultTensor3DJsonConverter<float>());

                        // Called on the result text before deserialising, the same way Read treats
                        // stored input.
                        LoadCombinationComponent.EnsureKnownTypes(_analysisJsonResult);
                        GlassAnalysisOutput glassAnalysisOutput = JsonConvert.DeserializeObject<GlassAnalysisOutput>(_analysisJsonResult, settings);
                        DA.SetData(0, "200 - Analysis completed");
                        DA.SetData(1, new GH_ObjectWrapper(glassAnalysisOutput));
                        DA.SetData(2, new GH_ObjectWrapper(_glassModelData));
                        // Setting IDLE here means the RUNNING block below is skipped during this
                        // same solve.
                        _status = ExecutionStatus.IDLE;
                        Message = "Analysis Ready";
                    }
                    else
                    {
                        DA.SetData(0, $"{_responseStatus} - {_responseMessage}");
                        Message = "Analysis Failed";
                        _status = ExecutionStatus.IDLE;
                    }
                }

                // Builds a fresh analysis input from the inputs. Each validation failure adds an
                // error and sets IDLE. Some failed GetData calls return without touching the
                // status, which leaves RUNNING in place so the next solve tries again.
                if (_status == ExecutionStatus.RUNNING)
                {
                    Message = "";

                    // Authentication is checked before anything is read, so an unauthenticated
                    // press sends nothing.
                    if (!AuthComponent.IsAuthenticated())
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    GH_ObjectWrapper glassObj = new GH_ObjectWrapper();
                    List<GH_ObjectWrapper> glassObjectsTmp = new List<GH_ObjectWrapper>();
                    List<GH_Restraint> restraintGhUiList = new List<GH_Restraint>();
                    Rhino.Geometry.Mesh twDimMesh = new Rhino.Geometry.Mesh();

                    // GetData on an item input would take only one item; these checks reject a
                    // mesh, standard, stratigraphy or job reference input that holds more than
                    // one.
                    if (Params.Input[(int)ParamsIdx.MESH].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one mesh is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    if (Params.Input[(int)ParamsIdx.STANDARD].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one standard is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    if (Params.Input[(int)ParamsIdx.STRATIGRAPHY].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one stratigraphy is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    if (Params.Input[(int)ParamsIdx.GLASS_MODEL].VolatileDataCount > 1)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one glass model reference is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    // Conversion factor for one unit of the current document length into metres,
                    // as UnitsConvert returns it; every coordinate sent onward is multiplied by
                    // it.
                    double factor = UnitsConvert.Convert(1, UnitsComponent.CurrentDocumentLength(), UnitsConvert.LengthUnits.m);

                    // A new input object for each run, so nothing from an earlier run carries
                    // over; output 2 and Write see this object even if the run stops later.
                    _glassModelData = new GlassAnalysisInput();

                    if (!DA.GetData((int)ParamsIdx.MESH, ref twDimMesh))
                    {
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    // Normals are rebuilt when their count differs from the vertex count, because
                    // NormalAt is used below to orient load areas.
                    if (twDimMesh.Normals.Count != twDimMesh.Vertices.Count)
                        twDimMesh.RebuildNormals();

                    // Only the converted copy is scaled by the factor; twDimMesh stays in document
                    // units and is used unscaled for the load-area matching below.
                    _glassModelData.Mesh = GhMeshConverter.ToMmMesh(twDimMesh, factor);

                    if (!DA.GetData((int)ParamsIdx.STANDARD, ref glassObj))
                    {
                        return;
                    }

                    Standard standard = glassObj.Value as Standard;

                    if (standard == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong standard object");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    // The standard is stored as its Clone(), while the stratigraphy below is
                    // stored as received.
                    _glassModelData.Standard = (Standard)standard.Clone();

                    if (!DA.GetData((int)ParamsIdx.STRATIGRAPHY, ref glassObj))
                    {
                        return;
                    }

                    GlassPlateProperty stratigraphy = glassObj.Value as GlassPlateProperty;

                    if (stratigraphy == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong stratigraphy object");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    _glassModelData.Stratigraphy = stratigraphy;

                    if (!DA.GetDataList((int)ParamsIdx.RESTRAIN, restraintGhUiList))
                    {
                        return;
                    }
                    foreach (var glassRestraint in restraintGhUiList)
                    {
                        // Each restraint is cloned before its point and coordinate-system origin
                        // are scaled by the factor. Axis vectors V1–V3 are copied unscaled.
                        var restraint = (NodeRestrain)glassRestraint.Value.Clone();

                        if (restraint != null)
                        {
                            restraint.Point = new NodeElement(new Galreren.Geometry.Point3d(restraint.Point.Position.X * factor, restraint.Point.Position.Y * factor, restraint.Point.Position.Z * factor));
                            restraint.CoordinateSystem = new CoordinateSystem(
                                    new Galreren.Geometry.Point3d(restraint.CoordinateSystem.Origin.X * factor, restraint.CoordinateSystem.Origin.Y * factor, restraint.CoordinateSystem.Origin.Z * factor),
                                    restraint.CoordinateSystem.V1, restraint.CoordinateSystem.V2, restraint.CoordinateSystem.V3);

                            _glassModelData.Restrains.Add(restraint);
                        }
                    }
                    // The temporary list is reused for loads, combinations and spacers, so it is
                    // cleared before each read.
                    glassObjectsTmp.Clear();
                    if (!DA.GetDataList((int)ParamsIdx.LOAD, glassObjectsTmp))
                    {
                        return;
                    }

                    foreach (var glassLoad in glassObjectsTmp)
                    {
                        // Loads whose value is null are skipped; the others are cloned, and their
                        // Shape is replaced with a new Shape, so the rewriting below works on the
                        // copy.
                        var load = (Load)glassLoad.Value;

                        if (load != null)
                        {
                            load = (Load)load.Clone();

                            Shape loadArea = null;
                            // Only NormalAreaLoad and AreaLoad carry a Shape, and NormalAreaLoad
                            // is tested first; any other load is added unchanged.
                            if (load is NormalAreaLoad)
                            {
                                (load as NormalAreaLoad).Shape = new Shape((load as NormalAreaLoad).Shape);
                                loadArea = (load as NormalAreaLoad).Shape;
                            }
                            else if (load is AreaLoad)
                            {
                                (load as AreaLoad).Shape = new Shape((load as AreaLoad).Shape);
                                loadArea = (load as AreaLoad).Shape;
                            }

                            // The area's fill points are snapped onto mesh edges. The fill becomes
                            // a closed polyline, mesh edges lying along it are collected and
                            // joined into one loop, and that loop, oriented and scaled, replaces
                            // the load's shape.
                            if (loadArea != null)
                            {
                                List<Curve> filteredResult = new List<Curve>();

                                Polyline tmpPolyline = new Polyline();

                                foreach (var pt in loadArea.Fill)
                                {
                                    tmpPolyline.Add(new Rhino.Geometry.Point3d(pt.X, pt.Y, pt.Z));
                                }

                                // Closes the polyline when its first and last points are more than
                                // 0.0001 apart in document units; a fill that already repeats its
                                // first point is left as it is.
                                if (tmpPolyline[0].DistanceTo(tmpPolyline[tmpPolyline.Count - 1]) > 0.0001)
                                {
                                    tmpPolyline.Add(new Rhino.Geometry.Point3d(loadArea.Fill[0].X, loadArea.Fill[0].Y, loadArea.Fill[0].Z));
                                }

                                // An edge is kept only if its midpoint and both ends lie within
                                // 10% of the edge's own length from the polyline; an edge 0.5 long
                                // gets a tolerance of 0.05. Testing the midpoint as well rejects
                                // an edge whose two ends touch the outline while the edge itself
                                // cuts across the inside.
                                for (int i = 0; i < twDimMesh.TopologyEdges.Count; i++)
                                {
                                    var lne = twDimMesh.TopologyEdges.EdgeLine(i);

                                    var mdleLinePt = (lne.From + lne.To) * 0.5;

                                    var tol = lne.Length * .1;

                                    if (tmpPolyline.ClosestPoint(mdleLinePt).DistanceTo(mdleLinePt) < tol &&
                                       tmpPolyline.ClosestPoint(lne.From).DistanceTo(lne.From) < tol &&
                                       tmpPolyline.ClosestPoint(lne.To).DistanceTo(lne.To) < tol)
                                    {
                                        filteredResult.Add(new LineCurve(lne));
                                    }
                                }

                                // The kept edges must join into exactly one curve. Zero curves (no
                                // edge matched) or several curves (gaps or separate pieces) stop
                                // the run as an invalid area.
                                Rhino.Geometry.Curve[] crvs = Rhino.Geometry.Curve.JoinCurves(filteredResult);

                                if (crvs.Length != 1)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Detected a load With an invalid Area");
                                    _status = ExecutionStatus.IDLE;
                                    return;
                                }

                                Curve curve = crvs[0];

                                // Mesh normal at the point closest to the curve's bounding-box
                                // centre, searched with no distance limit.
                                var center = curve.GetBoundingBox(true).Center;

                                var normal = twDimMesh.NormalAt(twDimMesh.ClosestMeshPoint(center, double.MaxValue));

                                // Parameter at a quarter of the curve's length, used as the second
                                // direction for the orientation test.
                                curve.NormalizedLengthParameter(0.25, out double param);

                                // Check For curve orientation
                                var crossNorm = Rhino.Geometry.Vector3d.CrossProduct(curve.PointAtStart - center, curve.PointAt(param) - center);

                                // The cross product of the centre-to-start and
                                // centre-to-quarter-point vectors follows the loop's direction of
                                // travel. A negative dot product with the mesh normal means the
                                // loop runs clockwise seen from the normal side, so the curve is
                                // reversed to run counterclockwise.
                                if ((crossNorm * normal) < 0)
                                    curve.Reverse();

                                var curvePts = new List<Galreren.Geometry.Point3d>();

                                // Takes the start point of each sub-curve GetSubCurvesCompat
                                // yields, scaled by the factor, then appends the curve's start
                                // again so the polygon is closed explicitly; four sub-curves give
                                // five points.
                                foreach (var cr in curve.GetSubCurvesCompat())
                                {
                                    curvePts.Add(new Galreren.Geometry.Point3d(cr.PointAtStart.X * factor, cr.PointAtStart.Y * factor, cr.PointAtStart.Z * factor));
                                }
                                curvePts.Add(new Galreren.Geometry.Point3d(curve.PointAtStart.X * factor, curve.PointAtStart.Y * factor, curve.PointAtStart.Z * factor));

                                // The shape is rebuilt from the polygon alone, with the other two
                                // constructor arguments null.
                                var normalAreaLoad = load as NormalAreaLoad;

                                if (normalAreaLoad != null)
                                    normalAreaLoad.Shape = new Shape(new Polygon3d(curvePts), null, null);
                                else
                                {
                                    var areaLoad = load as AreaLoad;

                                    if (areaLoad != null)
                                        areaLoad.Shape = new Shape(new Polygon3d(curvePts), null, null);
                                }
                            }

                            // Every non-null load is added, area-based or not, after any shape
                            // rewrite.
                            _glassModelData.Loads.Add(load);
                        }
                    }

                    glassObjectsTmp.Clear();

                    if (!DA.GetDataList((int)ParamsIdx.COMBINATION, glassObjectsTmp))
                    {
                        return;
                    }

                    foreach (var glassCombination in glassObjectsTmp)
                    {
                        // A combination whose value is null is skipped; the source Guid is copied
                        // onto the clone explicitly after cloning.
                        var combination = (GlassCombination)((GlassCombination)glassCombination.Value)?.Clone();
                        if (combination != null)
                        {
                            combination.Guid = ((GlassCombination)glassCombination.Value).Guid;

                            // Maps load-case name to coefficient. Dictionary.Add throws on a
                            // repeated name, and the outer catch then reports the exception and
                            // sets IDLE.
                            Dictionary<string, double> coefficientsPerLoadCase = new Dictionary<string, double>();

                            // Check load existance and coefficients duplicates
                            foreach (var coeff in combination.Coefficients)
                            {
                                coefficientsPerLoadCase.Add(coeff.LoadCase.Name, coeff.Coefficient);
                                // Load Count
                                int loadCnt = 0;
                                // Counts the loads collected above whose load case has the
                                // coefficient's name, so loads must be read before combinations.
                                foreach (var load in _glassModelData.Loads)
                                {
                                    if (load.LoadCase.Name == coeff.LoadCase.Name)
                                        loadCnt++;
                                }

                                if (loadCnt == 0)
                                {
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There should be at least one load for load case: " + coeff.LoadCase.Name);
                                    _status = ExecutionStatus.IDLE;
                                    return;
                                }

                                // Wind Pressure and Wind Suction may each have one or two loads,
                                // and every other load case exactly one; for example, three loads
                                // under Wind Suction fail, and so do two loads under any other
                                // case.
                                if (coeff.LoadCase.Name == "Wind Pressure" ||
                                   coeff.LoadCase.Name == "Wind Suction")
                                {
                                    if (loadCnt > 2)
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No more than two loads are allowed for load case: " + coeff.LoadCase.Name);
                                        _status = ExecutionStatus.IDLE;
                                        return;
                                    }
                                }
                                else
                                {
                                    if (loadCnt > 1)
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Multiple loads are not allowed for load case: " + coeff.LoadCase.Name);
                                        _status = ExecutionStatus.IDLE;
                                        return;
                                    }
                                }
                            }

                            // Set combination coefficients only once
                            var doneHashSet = new HashSet<LoadCaseBase>();
                            // The coefficients are rebuilt from the loads' own LoadCase objects,
                            // so the combination refers to the same instances as the loads. The
                            // hash set adds each load case once, in the order the loads appear,
                            // and only cases named in the original coefficients get an entry.
                            combination.Coefficients.Clear();

                            foreach (var load in _glassModelData.Loads)
                            {
                                if (!doneHashSet.Contains(load.LoadCase) && coefficientsPerLoadCase.ContainsKey(load.LoadCase.Name))
                                {
                                    doneHashSet.Add(load.LoadCase);
                                    combination.AddLoadCaseCoefficient(load.LoadCase, coefficientsPerLoadCase[load.LoadCase.Name]);
                                }
                            }

                            // Standard Dependent limit states
                            if (_glassModelData.Standard is StandardEN16612)
                            {
                                // With StandardEN16612, SLS_QP maps to GLASS_USABILITY,
                                // SLS_ACCIDENTAL to POINT_CONNECTED_GLASS_PANEL and any other
                                // usage to ULTIMATE_LIMIT_STATE.
                                if (combination.Usage == LoadCombinationUsages.SLS_QP)
                                {
                                    combination.LimitState = LimitStates.GLASS_USABILITY;
                                }
                                else if (combination.Usage == LoadCombinationUsages.SLS_ACCIDENTAL)
                                {
                                    combination.LimitState = LimitStates.POINT_CONNECTED_GLASS_PANEL;
                                }
                                else
                                {
                                    combination.LimitState = LimitStates.ULTIMATE_LIMIT_STATE;
                                }
                            }
                            else if (_glassModelData.Standard is StandardASTM1300)
                            {
                                // With StandardASTM1300, SLS_ASD maps to MAXIMUM_DEFLECTION,
                                // SLS_ASD_WIND to FRACTIONAL_OF_DEFLECTION and any other usage to
                                // ULTIMATE_LIMIT_STATE; any other standard always gets
                                // ULTIMATE_LIMIT_STATE.
                                if (combination.Usage == LoadCombinationUsages.SLS_ASD)
                                {
                                    combination.LimitState = LimitStates.MAXIMUM_DEFLECTION;
                                }
                                else if (combination.Usage == LoadCombinationUsages.SLS_ASD_WIND)
                                {
                                    combination.LimitState = LimitStates.FRACTIONAL_OF_DEFLECTION;
                                }
                                else
                                {
                                    combination.LimitState = LimitStates.ULTIMATE_LIMIT_STATE;
                                }
                            }
                            else
                            {
                                combination.LimitState = LimitStates.ULTIMATE_LIMIT_STATE;
                            }
                            _glassModelData.Combinations.Add(combination);
                        }
                    }


                    if (!DA.GetData((int)ParamsIdx.GLASS_MODEL, ref glassObj))
                    {
                        return;
                    }

                    GlassJobReference glassJobReference = glassObj.Value as GlassJobReference;

                    if (glassJobReference == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong glass model reference object");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    // Only the job id is taken from the reference object.
                    _glassModelData.JobId = glassJobReference.JobId;

                    // Spacers are read only when the stratigraphy has air chambers; with none, any
                    // spacer input is ignored. Spacers are stored as received, without cloning or
                    // scaling.
                    if (_glassModelData.Stratigraphy.CountAirChambers > 0)
                    {
                        glassObjectsTmp.Clear();
                        if (DA.GetDataList((int)ParamsIdx.SPACER, glassObjectsTmp))
                        {
                            foreach (var glassSpacer in glassObjectsTmp)
                            {
                                var spacer = (SpacerRestrain)glassSpacer.Value;

                                if (spacer != null)
                                {
                                    _glassModelData.SpacerRestrains.Add(spacer);
                                }
                            }
                        }
                    }

                    // glassObj is replaced so the value checked below can only come from the
                    // reference temperatures input.
                    glassObj = new GH_ObjectWrapper();
                    if (!DA.GetData((int)ParamsIdx.REFERENCE_TEMPERATURES, ref glassObj))
                    {
                        return;
                    }

                    _glassModelData.ReferenceTemperatures = glassObj.Value as ReferenceTemperatures;

                    if (_glassModelData.ReferenceTemperatures == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong type for reference temperatures.");
                        _status = ExecutionStatus.IDLE;
                        return;
                    }

                    // With no options connected, a default AnalysisOptions is used; a connected
                    // value of any other type is an error.
                    GH_ObjectWrapper analysisOptionsIn = new GH_ObjectWrapper();
                    if (!DA.GetData((int)ParamsIdx.ANALYSIS_OPTIONS, ref analysisOptionsIn))
                    {
                        _glassModelData.AnalysisOptions = new GlassHopper.Definitions.AnalysisOptions();
                    }
                    else
                    {
                        _glassModelData.AnalysisOptions = analysisOptionsIn.Value as GlassHopper.Definitions.AnalysisOptions;
                        if (_glassModelData.AnalysisOptions == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong type for analysis options.");
                            _status = ExecutionStatus.IDLE;
                            return;
                        }
                    }

                    // Check the shear overrides for each load combination
                    if (_glassModelData.Combinations.Count > 0 && _glassModelData.Stratigraphy.Count > 0)
                    {
                        // Runs only when there are combinations and layers. Interlayer materials
                        // are looked up once for all combinations; on failure, mtrlErrorIdx gives
                        // the layer named in the error.
                        int interlayersCount = _glassModelData.Stratigraphy.CountInterlayers;

                        if (!LoadCombinationShearComponent.GetInterlayersMaterials(_glassModelData.Stratigraphy,
                                                                                  out InterlayerMaterial[] interlayerMaterials,
                                                                                  out int mtrlErrorIdx))
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong material for interlayer at layer {mtrlErrorIdx}.");
                            _status = ExecutionStatus.IDLE;
                            return;
                        }

                        for (int i = 0; i < _glassModelData.Combinations.Count; i++)
                        {
                            GlassCombination comb = _glassModelData.Combinations[i];
                            int interShearOverridesCnt = comb.InterlayersShearModulesOverride.Length;

                            // A combination with no overrides gets them computed from the loads,
                            // reference temperatures and interlayer materials. A combination with
                            // overrides must have exactly one per interlayer: 2 overrides with 3
                            // interlayers fail. With no interlayers and no overrides, nothing is
                            // done.
                            if (interShearOverridesCnt == 0 && interlayersCount > 0)
                            {
                                if (LoadCombinationShearComponent.SetShearOverrides(_glassModelData.Loads,
                                                                                    _glassModelData.ReferenceTemperatures,
                                                                                    interlayersCount,
                                                                                    interlayerMaterials,
                                                                                    comb,
                                                                                    out string errMsg))
                                    continue;

                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errMsg);
                                _status = ExecutionStatus.IDLE;
                                return;
                            }
                            else if (interShearOverridesCnt != 0 && interShearOverridesCnt != interlayersCount)
                            {
                                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid interlayer shear overrides size, there are {interlayersCount} interlayers.");
                                _status = ExecutionStatus.IDLE;
                                return;
                            }
                        }
                    }


                    // Serialised before the limit check, after every validation and shear override
                    // above has been applied.
                    string jsonInput = _glassModelData.ToJson();

                    // The previous result is cleared, so Write stores an empty result while this
                    // run is pending or after it is rejected by the limits.
                    _analysisJsonResult = "";

                    // The run goes ahead only within the limits. WAITING is set before the request
                    // starts, so the later READY from SendAnalysis is not overwritten. The task is
                    // discarded rather than awaited, so this solve returns at once, and
                    // ExpireSolution(true) schedules the WAITING solve that starts the message
                    // animation.
                    if (CheckAreLimitsMet(_glassModelData.Mesh.Vertices.Count, _glassModelData.Stratigraphy.Count, _glassModelData.Combinations.Count, _glassModelData.Stratigraphy.CountAirChambers) == false)
                    {
                        _status = ExecutionStatus.WAITING;
                        _ = SendAnalysis(jsonInput);
                        Message = "Analyzing Glass";
                        ExpireSolution(true);
                    }
                }

            }
            catch (Exception e)
            {
                // The message is shown as a runtime error, and IDLE lets the next button press
                // start over.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                _status = ExecutionStatus.IDLE;
            }
        }
        /// <summary>
        /// Posts the JSON to the analysis route on the server URI with the timeout above; the two
        /// boolean flags are passed through as given. A 2xx body goes to _analysisJsonResult and
        /// any other body to _responseMessage. Either way READY is set under the lock and a new
        /// solution is requested so SolveInstance can write the outputs. On an exception, status 0
        /// and the exception text are stored and READY is set in the same way.
        /// </summary>
        public async Task SendAnalysis(string data)
        {
            try
            {
                using HttpResponseMessage response = await HttpClientFactory.PostAsync(GlassHopperLoader.AppsApiServerUri, "api/GlassChecker/analysis", data, true, true, AnalysisTimeOutInSeconds);

                _responseStatus = (int)response.StatusCode;

                string responseContentAsString = await response.Content.ReadAsStringAsync();
                // Same 200–299 range that SolveInstance treats as success.
                if (_responseStatus < 200 || _responseStatus > 299)
                {
                    _responseMessage = responseContentAsString;
                }
                else
                {
                    _analysisJsonResult = responseContentAsString;
                }
                lock (_lockObj)
                {
                    _status = ExecutionStatus.READY;
                    ExpireSolution(true);
                }
            }
            catch (Exception exc)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + exc.Message);
                lock (_lockObj)
                {
                    _responseStatus = 0;
                    _responseMessage = "Exception: " + exc.Message;
                    _status = ExecutionStatus.READY;
                    ExpireSolution(true);
                }
            }
        }

        /// <summary>
        /// Waits 500 ms, builds the message with _waitingCounter % 4 dots and advances the counter.
        /// If the status is still WAITING it shows the message and requests another solve, which
        /// calls this again; otherwise it resets the counter to 1 for the next run. Trace: 1 gives
        /// "Analyzing Glass.", then 2 gives two dots, 3 gives three, 0 gives none, then 1 again.
        /// </summary>
        public async Task WaitingUpdate()
        {
            await Task.Delay(500);
            string waitingMsg = "Analyzing Glass";
            for (int i = 0; i < (_waitingCounter % 4); i++)
            {
                waitingMsg += ".";
            }
            _waitingCounter = (_waitingCounter + 1) % 4;
            lock (_lockObj)
            {
                if (_status == ExecutionStatus.WAITING)
                {
                    Message = waitingMsg;
                    ExpireSolution(true);
                }
                else
                {
                    _waitingCounter = 1;
                }
            };
        }
        /// <summary>
        /// Stores the last result JSON and the input JSON, or an empty string when no run has built
        /// an input, alongside the base component data.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("Results", _analysisJsonResult);
            writer.SetString("GlassModel", _glassModelData?.ToJson() ?? "");
            return base.Write(writer);
        }

        /// <summary>
        /// Restores the input (an empty GlassAnalysisInput when none was stored), then the result.
        /// A non-empty result sets READY with status 200, so the first solve after opening
        /// deserialises it and fills all outputs without a new request.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var json = string.Empty;
            _glassModelData = new GlassAnalysisInput();

            if (reader.TryGetString("GlassModel", ref json) && json.Length > 0)
            {
                LoadCombinationComponent.EnsureKnownTypes(json);
                _glassModelData = GlassAnalysisInput.FromJson(json);
            }

            _analysisJsonResult = reader.GetString("Results");

            if (_analysisJsonResult.Length > 0)
            {
                _responseStatus = (int)System.Net.HttpStatusCode.OK;
                _responseMessage = "Loaded last results";
                _status = ExecutionStatus.READY;
            }
            return base.Read(reader);
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => GlassHopper.Resources.Resources.AnalysisIcon;

        /// <summary>
        /// Identifies this component type in saved documents; documents store this Guid to find the
        /// component when they are opened.
        /// </summary>
        public override Guid ComponentGuid => new Guid("06617b9c-53be-4424-8b4b-ef9f46a67818");

        /// <summary>
        /// Ignored while a run is being prepared or is waiting. From IDLE or READY it starts a new
        /// run and requests a solve.
        /// </summary>
        void RunButtonPressed()
        {
            if (_status == ExecutionStatus.RUNNING || _status == ExecutionStatus.WAITING)
                return;

            _status = ExecutionStatus.RUNNING;
            ExpireSolution(true);
        }
    }
}
