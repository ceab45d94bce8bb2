/*
 * Drives a Grasshopper component that collects a glass model from its inputs, sends it as JSON to
 * a remote analysis service and publishes the returned results. Execution is a small state machine
 * held in _status: the Run button moves IDLE to RUNNING, SolveInstance then builds and validates
 * the input, switches to WAITING and fires SendAnalysis without awaiting it. While WAITING, each
 * solve calls WaitingUpdate, which re-expires the solution to animate the message. SendAnalysis
 * switches to READY, and the next solve deserializes the results and returns to IDLE. Subscription
 * plan limits are refreshed through an authentication callback and checked before each request,
 * and results, input and limits are saved with the document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GlassHopper.Converter;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Resources;
using GlassHopper.Extensions;
using Galreren.Geometry;
using Galreren.Geometry.Meshes;
using Galreren.Model;
using Galreren.Model.Combinations;
using Galreren.Model.Elements;
using Galreren.Model.Loads;
using Galreren.Model.LoadCases;
using Galreren.Model.JsonConverter;
using Galreren.Model.Materials;
using Galreren.Model.Restrains;
using Galreren.Model.Sections.Glass;
using Galreren.Model.Standards;
using Galreren.Utilities.Units;
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GlassHopper.Attributes;
using Grasshopper;
using GlassHopper.Helpers;

namespace GlassHopper.Components
{
    /// <summary>
    /// Base for the analysis components; subclasses supply the fourth output and its data through
    /// AddData3Output and SetData3Mesh.
    /// </summary>
    public abstract class GlassAnalysisComponentBase : GH_Component
    {
        /// <summary>
        /// Passed to the POST in SendAnalysis as the timeout, in seconds, for one analysis request.
        /// </summary>
        public const int AnalysisTimeOutInSeconds = 600;

        public GlassAnalysisComponentBase() : base("Glass Analysis", "GA",
            "Runs the analysis on the glass", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.ANALYSIS])
        {
        }

        /// <summary>
        /// On insertion the component stores its limits callback in a field, registers it with the
        /// shared authentication component and invokes the registered callbacks, so plan limits are
        /// requested as soon as the component is placed.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // The lambda is kept in a field because RemovedFromDocument must unregister this same
            // delegate instance; a new lambda would not compare equal to the registered one.
            _getLimitsCallback = async () => await GetLimits();
            AuthComponentBase.RegisterCallback(_getLimitsCallback);
            AuthComponentBase.InvokeCallbacks();
            base.AddedToDocument(document);
        }
        /// <summary>
        /// Unregisters the stored callback so a removed component no longer receives limit updates.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            AuthComponentBase.UnregisterCallback(_getLimitsCallback);
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Reloads the plan limits when authenticated and expires the solution only if one of the
        /// five compared limits changed, so repeated callbacks with the same limits do not trigger
        /// a re-solve. Exceptions become an error message on the component.
        /// </summary>
        private async Task GetLimits()
        {
            try
            {
                if (AuthComponentBase.IsAuthenticated())
                {
                    // The previous limits are kept to compare against; on the first call they are
                    // null, so any non-null new limits count as a change.
                    var oldLimits = _plansLimits;
                    _plansLimits = AuthComponentBase.GetPlansLimits();
                    if (oldLimits?.MaxCombinationPerAnalysis != _plansLimits?.MaxCombinationPerAnalysis
                        || oldLimits?.MaxMeshNodes2D != _plansLimits?.MaxMeshNodes2D
                        || oldLimits?.MaxMeshNodes3D != _plansLimits?.MaxMeshNodes3D
                        || oldLimits?.MaxLayers != _plansLimits?.MaxLayers
                        || oldLimits?.MaxPackages != _plansLimits?.MaxPackages)
                    {
                        // Re-solving lets the new limits be applied to the next run.
                        this.ExpireSolution(true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the default attributes with a single Run button; pressing it is the only place
        /// shown that moves the state machine out of IDLE.
        /// </summary>
        public override void CreateAttributes()
        {
            this.m_attributes = new ComponentOneButtonAttributes(this, "Run");
            (m_attributes as ComponentOneButtonAttributes).ButtonPressed += delegate ()
            {
                // Presses during RUNNING or WAITING are ignored, so only one request is built or
                // in flight at a time.
                if (_status != ExecutionStatus.RUNNING && _status != ExecutionStatus.WAITING)
                {
                    // RUNNING must be set before ExpireSolution so the solve it triggers takes the
                    // input-building branch of SolveInstance.
                    _status = ExecutionStatus.RUNNING;
                    ExpireSolution(true);
                }
            };
        }

        /// <summary>
        /// Lets a subclass register the fourth output parameter, added after the three outputs
        /// registered here.
        /// </summary>
        protected abstract void AddData3Output(GH_OutputParamManager pManager);
        /// <summary>
        /// Called from the READY branch after outputs 0 to 2 are set, to fill the subclass's fourth
        /// output.
        /// </summary>
        protected abstract void SetData3Mesh(IGH_DataAccess DA);

        /// <summary>
        /// Guards the status change and ExpireSolution calls made from SendAnalysis and
        /// WaitingUpdate, which run as tasks rather than inside SolveInstance.
        /// </summary>
        protected readonly object _lockObj = new object();
        /// <summary>
        /// Current step of the state machine; it starts as IDLE, the enum's default value, so a new
        /// component does nothing until Run is pressed.
        /// </summary>
        protected ExecutionStatus _status;
        /// <summary>
        /// HTTP status of the last response; it starts at BadRequest and SendAnalysis sets it to 0
        /// when the request throws, so the READY branch reports a failure unless a 2xx status was
        /// received.
        /// </summary>
        protected int _responseStatus = (int)System.Net.HttpStatusCode.BadRequest;
        protected string _responseMessage = "";
        /// <summary>
        /// Raw JSON body of the last successful analysis; it is cleared before each request and
        /// persisted by Write.
        /// </summary>
        protected string _analysisJsonResult = "";

        /// <summary>
        /// Drives the dot animation in WaitingUpdate, cycling through 1, 2, 3, 0.
        /// </summary>
        protected int _waitingCounter = 1;
        protected GlassAnalysisInput _glassModelData;
        /// <summary>
        /// Plan limits from the authentication component; null means they could not be collected
        /// and blocks analyses in CheckAreLimitsMet.
        /// </summary>
        PlanLimitsDto? _plansLimits;
        private AuthComponentBase.OnAuthCallback _getLimitsCallback;

        /// <summary>
        /// IDLE waits for the button, RUNNING builds and sends the request, WAITING animates while
        /// the request is in flight, READY publishes the response on the next solve.
        /// </summary>
        protected enum ExecutionStatus
        {
            IDLE,
            RUNNING,
            WAITING,
            READY,
        }

        /// <summary>
        /// Input indices used by SolveInstance: 0 mesh, 1 standard, 2 stratigraphy, 3 restraints, 4
        /// loads, 5 combinations, 6 model reference, 7 spacers, 8 reference temperatures, 9
        /// analysis options. Only spacers and options are optional.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Quad Mesh", "QM", "The quad mesh representing the glass", GH_ParamAccess.item);

            pManager.AddGenericParameter("Standard", "S", "Standard being used for validation", GH_ParamAccess.item);
            pManager.AddGenericParameter("Stratigraphy", "S", "Stratigraphy of glass layers", GH_ParamAccess.item);

            pManager.AddGenericParameter("Restraints", "R", "Restraints applied to the glass", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads to use durig analysis", GH_ParamAccess.list);
            pManager.AddGenericParameter("Combinations", "C", "Load combinations", GH_ParamAccess.list);

            pManager.AddGenericParameter("Glass Model Reference", "G", "Reference of glass model data in https://apps.galreren.it/", GH_ParamAccess.item);
            var idxSpacer = pManager.AddGenericParameter("Spacers", "SP", "Glazing spacers placed between glass panes in insulating glass units (IGUs)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Reference temperatures", "T", "Reference temperatures used for bonding stiffness calculation", GH_ParamAccess.item);
            var idxAnalysisOptions = pManager.AddGenericParameter("Analysis options", "O", "The created analysis options", GH_ParamAccess.item);
            // Optional inputs let DA.GetData return false without the component reporting missing
            // data; SolveInstance then falls back to no spacers or to default analysis options.
            pManager[idxSpacer].Optional = true;
            pManager[idxAnalysisOptions].Optional = true;
        }

        /// <summary>
        /// Outputs 0 to 2 are set by index in the READY branch, so their order here must stay in
        /// step with those SetData calls.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Response", "R", "API Response", GH_ParamAccess.item);
            pManager.AddGenericParameter("Analysis Results", "A", "Object representing the results of the analysis", GH_ParamAccess.item);
            pManager.AddGenericParameter("Glass Model Data", "G", "Object collecting glass model data", GH_ParamAccess.item);
            AddData3Output(pManager);
        }

        /// <summary>
        /// Returns false and resets the component to IDLE with an error message at the first plan
        /// limit exceeded; a null limit means no cap for that quantity. The checks run in order:
        /// combinations, surface vertices, volume vertices, layers, packages.
        /// </summary>
        protected bool CheckAreLimitsMet(int vertices2dCount, int layersCount, int combinationsCount, int packagesCount)
        {
            // Users authenticated with the GALREREN method skip every limit check.
            if (AuthComponentBase.GetAuthMethod() == AuthComponentBase.AuthMethods.GALREREN)
                return true;
            var limitsName = $"Analysis limits.";
            if (_plansLimits is null)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect subscription plan limits. Try to relog to your account.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            // Comparing an int with a nullable int is false when the limit is null, but the
            // explicit null test keeps the unlimited case readable.
            if (_plansLimits.MaxCombinationPerAnalysis != null && combinationsCount > _plansLimits.MaxCombinationPerAnalysis)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{limitsName} The maximum number of combinations has been exceeded, {combinationsCount} greater than {_plansLimits.MaxCombinationPerAnalysis}.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            if (_plansLimits.MaxMeshNodes2D != null && vertices2dCount > _plansLimits.MaxMeshNodes2D)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{limitsName} The maximum number of surface mesh vertices has been exceeded, {vertices2dCount} greater than {_plansLimits.MaxMeshNodes2D}.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            // Volume vertex count is taken as the surface vertex count times layers plus one: for
            // example, 1,000 surface vertices and 3 layers give 1,000 × 4 = 4,000 volume vertices.
            var vertices3DCount = vertices2dCount * (layersCount + 1);
            if (_plansLimits.MaxMeshNodes3D != null && vertices3DCount > _plansLimits.MaxMeshNodes3D)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{limitsName} The maximum number of volume mesh vertices has been exceeded, {vertices3DCount} greater than {_plansLimits.MaxMeshNodes3D}.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            if (_plansLimits.MaxLayers != null && layersCount > _plansLimits.MaxLayers)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{limitsName} The maximum number of layers has been exceeded, {layersCount} greater than {_plansLimits.MaxLayers}.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            if (_plansLimits.MaxPackages != null && packagesCount > _plansLimits.MaxPackages)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{limitsName} The maximum number of packages has been exceeded, {packagesCount} greater than {_plansLimits.MaxPackages}.");
                _status = ExecutionStatus.IDLE;
                Message = "";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispatches on _status. IDLE clears the message, WAITING animates, READY publishes the
        /// stored response, and RUNNING gathers every input into a new GlassAnalysisInput,
        /// validates it, checks plan limits and starts the request. Any exception is reported and
        /// returns the component to IDLE.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                if (_status == ExecutionStatus.IDLE)
                {
                    Message = "";
                    return;
                }
                else if (_status == ExecutionStatus.WAITING)
                {
                    // WaitingUpdate is started without awaiting so this solve ends at once; the
                    // task re-expires the solution after its delay, which keeps the animation loop
                    // going until SendAnalysis sets READY.
                    WaitingUpdate();
                    return;
                }
                else if (_status == ExecutionStatus.READY)
                {
                    // Only a 2xx status is treated as success; 0 from a failed request and every
                    // other status take the error branch.
                    if (_responseStatus > 199 && _responseStatus < 300)
                    {
                        //Updating the output with the results from the server
                        JsonSerializerSettings deserializationOptions = new()
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        };
                        // These converters handle the single-precision displacement and tensor
                        // results in the response; TypeNameHandling.Auto lets type names in the
                        // JSON pick concrete subclasses.
                        deserializationOptions.Converters.Add(new ResultDisplacementJsonConverter<float>());
                        deserializationOptions.Converters.Add(new ResultTensor3DJsonConverter<float>());

                        // Called on the JSON before deserializing, the same step Read performs
                        // before rebuilding the saved model.
                        LoadCombinationComponent.EnsureKnownTypes(_analysisJsonResult);
                        GlassAnalysisOutput analysisOutput = JsonConvert.DeserializeObject<GlassAnalysisOutput>(_analysisJsonResult, deserializationOptions);

                        DA.SetData(0, "200 - Analysis completed");
                        DA.SetData(1, new GH_ObjectWrapper(analysisOutput));
                        DA.SetData(2, new GH_ObjectWrapper(_glassModelData));

                        // Runs after the common outputs so the subclass sees _glassModelData as it
                        // was when the request was sent.
                        SetData3Mesh(DA);

                        _status = ExecutionStatus.IDLE;
                        Message = "Analysis Ready";
                    }
                    else
                    {
                        DA.SetData(0, _responseStatus + " - " + _responseMessage);
                        _status = ExecutionStatus.IDLE;
                        Message = "Analysis Failed";
                    }
                    return;
                }
                else if (_status == ExecutionStatus.RUNNING)
                {
                    // Each early exit below resets _status to IDLE, except some missing-input
                    // returns, so another Run is needed to retry.
                    Message = "";
                    // The analysis request needs authentication, so the component stops here
                    // instead of building a model it cannot send.
                    if (!AuthComponentBase.TryAuthenticate())
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not authenticated. Please use Auth Component to authenticate.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }

                    GH_ObjectWrapper ghObject = new();

                    List<GH_ObjectWrapper> ghObjectList = new();

                    List<GH_Restraint> ghRestraintList = new();

                    Rhino.Geometry.Mesh rhMesh = new Rhino.Geometry.Mesh();

                    //Data input verification

                    //the variables accept null as input, so we check
                    if (Params.Input[0].VolatileDataCount > 1)
                    {
                        // The mesh, standard, stratigraphy and reference inputs are item access;
                        // more than one item would otherwise start several solves, so the run
                        // stops here.
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one mesh is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    if (Params.Input[1].VolatileDataCount > 1)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one standard is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    if (Params.Input[2].VolatileDataCount > 1)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one stratigraphy is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    if (Params.Input[6].VolatileDataCount > 1)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one glass model reference is allowed as input.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }

                    //set model length unit
                    var modelLengthUnit = UnitsComponent.CurrentDocumentLength();
                    // Conversion factor from the document length unit to metres, for example 0.001
                    // for a document in millimetres; it scales the mesh, restraints and load
                    // outlines.
                    var conversionFactor = UnitsConvert.Convert(1, modelLengthUnit, UnitsConvert.LengthUnits.m, 1);
                    // A fresh input object each run, so nothing from a previous analysis leaks
                    // into this one; it also becomes output 2 and the data Write saves.
                    _glassModelData = new GlassAnalysisInput();

                    //mesh
                    if (!DA.GetData(0, ref rhMesh))
                    {
                        // Without a mesh there is nothing to analyse, so the run ends in IDLE.
                        _status = ExecutionStatus.IDLE;
                        return;
                    }
                    // Normals are rebuilt when they do not match the vertices one to one, so each
                    // vertex has a normal for the conversion and for NormalAt in the load step.
                    if (rhMesh.Normals.Count != rhMesh.Vertices.Count)
                    {
                        rhMesh.RebuildNormals();
                    }
                    _glassModelData.Mesh = GhMeshConverter.ToMmMesh(rhMesh, conversionFactor);

                    //standard
                    if (!DA.GetData(1, ref ghObject))
                    {
                        return;
                    }
                    var glassStandard = ghObject.Value as Standard;
                    if (glassStandard == null)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong standard object");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    // The standard is cloned so changes to the model data do not reach the object
                    // held by the upstream component.
                    _glassModelData.Standard = (Standard)glassStandard.Clone();

                    //stratigraphy
                    if (!DA.GetData(2, ref ghObject))
                    {
                        return;
                    }
                    var stratigraphy = ghObject.Value as GlassPlateProperty;
                    if (stratigraphy == null)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong stratigraphy object");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    // The stratigraphy is stored without cloning; its layer, interlayer,
                    // air-chamber and package counts drive later checks.
                    _glassModelData.Stratigraphy = stratigraphy;

                    //restraints
                    if (!DA.GetDataList(3, ghRestraintList))
                    {
                        return;
                    }

                    // Each restraint is cloned and its point and coordinate-system origin are
                    // scaled to metres; the axis vectors are copied unscaled because they are
                    // directions.
                    foreach (GH_Restraint ghRes in ghRestraintList)
                    {
                        // A clone that comes back null is skipped instead of failing the run.
                        var clonedRestrain = (NodeRestrain)ghRes.Value.Clone();
                        if (clonedRestrain == null)
                        {
                            continue;
                        }
                        clonedRestrain.Point = new NodeElement(new Galreren.Geometry.Point3d(
                            clonedRestrain.Point.Position.X * conversionFactor,
                            clonedRestrain.Point.Position.Y * conversionFactor,
                            clonedRestrain.Point.Position.Z * conversionFactor));
                        clonedRestrain.CoordinateSystem = new CoordinateSystem(
                            new Galreren.Geometry.Point3d(
                                clonedRestrain.CoordinateSystem.Origin.X * conversionFactor,
                                clonedRestrain.CoordinateSystem.Origin.Y * conversionFactor,
                                clonedRestrain.CoordinateSystem.Origin.Z * conversionFactor),
                            clonedRestrain.CoordinateSystem.V1,
                            clonedRestrain.CoordinateSystem.V2,
                            clonedRestrain.CoordinateSystem.V3);
                        _glassModelData.Restrains.Add(clonedRestrain);
                    }

                    //loads
                    ghObjectList.Clear();
                    // Loads are cloned; area loads also get a new Shape so their outlines can be
                    // snapped to the mesh without touching the original objects. Other load types
                    // are added unchanged.
                    if (!DA.GetDataList(4, ghObjectList))
                    {
                        return;
                    }
                    foreach (GH_ObjectWrapper ghObj in ghObjectList)
                    {
                        // The cast throws if an item is not a Load, and the outer catch turns that
                        // into an error and IDLE.
                        Load? clonedLoad = (Load?)ghObj.Value;
                        if (clonedLoad == null)
                        {
                            continue;
                        }
                        clonedLoad = (Load)clonedLoad.Clone();
                        Shape loadShape;
                        if (clonedLoad is NormalAreaLoad nLoad)
                        {
                            nLoad.Shape = new Shape(nLoad.Shape);
                            loadShape = nLoad.Shape;
                        }
                        else if (clonedLoad is AreaLoad aLoad)
                        {
                            aLoad.Shape = new Shape(aLoad.Shape);
                            loadShape = aLoad.Shape;
                        }
                        else
                        {
                            // Only NormalAreaLoad and AreaLoad carry an outline that needs fitting
                            // to the mesh; any other load is added as is.
                            _glassModelData.Loads.Add(clonedLoad);
                            continue;
                        }
                        //check the outline
                        //if the outline is valid then modify the load outline to be on the glass model
                        List<Curve> curveSegments = [];
                        // The outline is rebuilt as a Rhino polyline in the same coordinates as
                        // the unscaled Rhino mesh; it is closed by repeating the first point when
                        // its ends are more than 0.0001 apart.
                        Polyline loadCurve = new();
                        foreach (Galreren.Geometry.Point3d p in loadShape.Fill)
                        {
                            loadCurve.Add(new(p.X, p.Y, p.Z));
                        }
                        if (loadCurve[0].DistanceTo(loadCurve[loadCurve.Count - 1]) > 0.0001)
                        {
                            loadCurve.Add(new(loadShape.Fill[0].X, loadShape.Fill[0].Y, loadShape.Fill[0].Z));
                        }
                        // Collects every mesh edge lying on the outline. An edge is kept only if
                        // its midpoint and both ends are within 10% of its own length from the
                        // polyline; for a 0.5 edge the tolerance is 0.05. The load area thus
                        // follows mesh edges exactly.
                        for (int eI = 0; eI < rhMesh.TopologyEdges.Count; eI++)
                        {
                            Line meshEdgeCrv = rhMesh.TopologyEdges.EdgeLine(eI);
                            Rhino.Geometry.Point3d meshEdgeCrvMid = (meshEdgeCrv.From + meshEdgeCrv.To) * 0.5;
                            double tolerance = meshEdgeCrv.Length * 0.1;
                            if (loadCurve.ClosestPoint(meshEdgeCrvMid).DistanceTo(meshEdgeCrvMid) < tolerance)
                            {
                                if (loadCurve.ClosestPoint(meshEdgeCrv.From).DistanceTo(meshEdgeCrv.From) < tolerance)
                                {
                                    if (loadCurve.ClosestPoint(meshEdgeCrv.To).DistanceTo(meshEdgeCrv.To) < tolerance)
                                    {
                                        curveSegments.Add(new LineCurve(meshEdgeCrv));
                                    }
                                }
                            }
                        }
                        // The kept edges must join into exactly one curve; no edges, or several
                        // separate pieces, mean the outline does not follow a single loop of mesh
                        // edges, and the run stops.
                        Curve[] fitLoadCurves = Rhino.Geometry.Curve.JoinCurves(curveSegments);
                        if (fitLoadCurves.Length != 1)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Detected a load With an invalid Area");
                            _status = ExecutionStatus.IDLE;
                            Message = "";
                            return;
                        }

                        //ok, area modified
                        Curve fitLoadCurve = fitLoadCurves[0];
                        //reorient the loadCurve
                        var fitLoadCrvCenter = fitLoadCurve.GetBoundingBox(true).Center;
                        double crvPar;
                        // The outline is made counter-clockwise about the mesh normal: the cross
                        // product of the vectors from the bounding-box centre to the start point
                        // and to the point at a quarter of the length points along the normal when
                        // the loop runs counter-clockwise, so a negative dot product reverses the
                        // curve.
                        Rhino.Geometry.Vector3d loadNormal = rhMesh.NormalAt(rhMesh.ClosestMeshPoint(fitLoadCrvCenter, double.MaxValue));
                        fitLoadCurve.NormalizedLengthParameter(0.25, out crvPar);
                        if (Rhino.Geometry.Vector3d.CrossProduct((fitLoadCurve.PointAtStart - fitLoadCrvCenter), (fitLoadCurve.PointAt(crvPar) - fitLoadCrvCenter)) * loadNormal < 0)
                        {
                            fitLoadCurve.Reverse();
                        }
                        List<Galreren.Geometry.Point3d> loadModelCurve = [];
                        // The loop's corners are the start points of its segments, scaled to
                        // metres; the start point is appended again so the polygon is closed.
                        foreach (Curve subCrv in fitLoadCurve.GetSubCurvesCompat())
                        {
                            loadModelCurve.Add(new(subCrv.PointAtStart.X * conversionFactor, subCrv.PointAtStart.Y * conversionFactor, subCrv.PointAtStart.Z * conversionFactor));
                        }
                        loadModelCurve.Add(new(fitLoadCurve.PointAtStart.X * conversionFactor, fitLoadCurve.PointAtStart.Y * conversionFactor, fitLoadCurve.PointAtStart.Z * conversionFactor));
                        // The fitted polygon replaces the shape on the cloned load, testing
                        // NormalAreaLoad first as in the earlier branch.
                        if (clonedLoad is NormalAreaLoad normalLoad)
                        {
                            normalLoad.Shape = new Shape(new Polygon3d(loadModelCurve));
                        }
                        else if (clonedLoad is AreaLoad areaLoad)
                        {
                            areaLoad.Shape = new Shape(new Polygon3d(loadModelCurve));
                        }
                        _glassModelData.Loads.Add(clonedLoad);
                    }

                    //combinations
                    ghObjectList.Clear();
                    // Combinations are cloned, keep the Guid of the original, have their load-case
                    // coefficients re-linked to the load cases of the loads collected above, and
                    // get a limit state chosen from the standard and usage.
                    if (!DA.GetDataList(5, ghObjectList))
                    {
                        return;
                    }
                    foreach (var ghObj in ghObjectList)
                    {
                        GlassCombination? clonedCombination = (GlassCombination?)((GlassCombination?)ghObj.Value)?.Clone();
                        if (clonedCombination == null)
                        {
                            continue;
                        }
                        // The clone's Guid is overwritten with the source's Guid, so results can
                        // be matched to the combination the user created.
                        clonedCombination.Guid = ((GlassCombination)ghObj.Value).Guid;

                        // Coefficients are keyed by load-case name; Dictionary.Add throws on a
                        // repeated name, which the outer catch reports as an error.
                        var combinationLoadCasesCoefficient = new Dictionary<string, double>();
                        foreach (var lcc in clonedCombination.Coefficients)
                        {
                            combinationLoadCasesCoefficient.Add(lcc.LoadCase.Name, lcc.Coefficient);

                            // Check that we have a load for each load case of the combination
                            int loadsCounterWithSameLoadCase = 0;
                            // Counts loads with the same load-case name. Zero stops the run, wind
                            // pressure and wind suction allow up to two loads, and every other
                            // case allows exactly one.
                            foreach (var load in _glassModelData.Loads)
                            {
                                if (load.LoadCase.Name == lcc.LoadCase.Name)
                                {
                                    loadsCounterWithSameLoadCase++;
                                }
                            }

                            if (loadsCounterWithSameLoadCase == 0)
                            {
                                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There should be at least one load for load case: " + lcc.LoadCase.Name);
                                _status = ExecutionStatus.IDLE;
                                Message = "";
                                return;
                            }
                            else if (lcc.LoadCase.Name == "Wind Pressure" || lcc.LoadCase.Name == "Wind Suction")
                            {
                                if (loadsCounterWithSameLoadCase > 2)
                                {
                                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No more than two loads are allowed for load case: " + lcc.LoadCase.Name);
                                    _status = ExecutionStatus.IDLE;
                                    Message = "";
                                    return;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (loadsCounterWithSameLoadCase > 1)
                            {
                                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Multiple loads are not allowed for load case: " + lcc.LoadCase.Name);
                                _status = ExecutionStatus.IDLE;
                                Message = "";
                                return;
                            }
                        }

                        //Assign same load case to the same name (or whatever, to prevent multiple load cases with the same name)
                        HashSet<LoadCaseBase> resolvedLoadCases = [];
                        // Coefficients are rebuilt from the loads' own load-case objects, matched
                        // by name, so the combination refers to the same instances serialized with
                        // the loads and not to copies with equal names.
                        clonedCombination.Coefficients.Clear();
                        foreach (var load in _glassModelData.Loads)
                        {
                            // The set stops a load case from being added twice when several loads
                            // share it.
                            if (!resolvedLoadCases.Contains(load.LoadCase) && combinationLoadCasesCoefficient.ContainsKey(load.LoadCase.Name))
                            {
                                resolvedLoadCases.Add(load.LoadCase);
                                clonedCombination.AddLoadCaseCoefficient(load.LoadCase, combinationLoadCasesCoefficient[load.LoadCase.Name]);
                            }
                        }

                        // Chooses the limit state from the standard and usage: Deflection maps to
                        // a serviceability state and ShortTime to an accidental state, each
                        // specific to EN 16612 or ASTM E1300, and everything else maps to
                        // ULTIMATE_ULS.
                        if (_glassModelData.Standard is StandardEN16612)
                        {
                            if (clonedCombination.Usage == LoadCombinationUsages.Deflection)
                            {
                                clonedCombination.LimitState = LimitStates.SERVICEABILITY_SLS_W;
                            }
                            else if (clonedCombination.Usage == LoadCombinationUsages.ShortTime)
                            {
                                clonedCombination.LimitState = LimitStates.ACCIDENTAL_1_MS;
                            }
                            else
                            {
                                clonedCombination.LimitState = LimitStates.ULTIMATE_ULS;
                            }
                        }
                        else if (_glassModelData.Standard is StandardASTM1300)
                        {
                            if (clonedCombination.Usage == LoadCombinationUsages.Deflection)
                            {
                                clonedCombination.LimitState = LimitStates.SERVICEABILITY_SLS;
                            }
                            else if (clonedCombination.Usage == LoadCombinationUsages.ShortTime)
                            {
                                clonedCombination.LimitState = LimitStates.ACCIDENTAL_1;
                            }
                            else
                            {
                                clonedCombination.LimitState = LimitStates.ULTIMATE_ULS;
                            }
                        }
                        else
                        {
                            clonedCombination.LimitState = LimitStates.ULTIMATE_ULS; //As default, consider ultimate limit state.
                        }
                        _glassModelData.Combinations.Add(clonedCombination);
                    }

                    //other
                    if (!DA.GetData(6, ref ghObject))
                    {
                        return;
                    }
                    // The reference supplies the job id sent with the request; any other object
                    // type stops the run.
                    GlassJobReference? reference = ghObject.Value as GlassJobReference;
                    if (reference == null)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong glass model reference object");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    _glassModelData.JobId = reference.JobId;

                    // Spacers are read only when the stratigraphy has air chambers; otherwise the
                    // optional input is ignored and the spacer list stays empty.
                    if (_glassModelData.Stratigraphy.CountAirChambers > 0)
                    {
                        ghObjectList.Clear();
                        if (DA.GetDataList(7, ghObjectList))
                        {
                            foreach (GH_ObjectWrapper ghObj in ghObjectList)
                            {
                                // The cast throws for non-spacer items, which the outer catch
                                // reports; null items are skipped.
                                var clonedSpacerRestrain = (SpacerRestrain?)ghObj.Value;
                                if (clonedSpacerRestrain == null)
                                {
                                    continue;
                                }
                                _glassModelData.SpacerRestrains.Add(clonedSpacerRestrain);
                            }
                        }
                    }

                    // A new wrapper is used so a failed GetData cannot leave the value from the
                    // spacers step in place.
                    ghObject = new GH_ObjectWrapper();
                    if (!DA.GetData(8, ref ghObject))
                    {
                        return;
                    }
                    var referenceTemperatures = ghObject.Value as ReferenceTemperatures;
                    if (referenceTemperatures == null)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong type for reference temperatures.");
                        _status = ExecutionStatus.IDLE;
                        Message = "";
                        return;
                    }
                    _glassModelData.ReferenceTemperatures = referenceTemperatures;

                    ghObject = new GH_ObjectWrapper();
                    if (!DA.GetData(9, ref ghObject))
                    {
                        // With no options connected, the default AnalysisOptions are used.
                        _glassModelData.AnalysisOptions = new AnalysisOptions();
                    }
                    else
                    {
                        var analysisOptions = ghObject.Value as AnalysisOptions;
                        if (analysisOptions == null)
                        {
                            this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Wrong type for analysis options.");
                            _status = ExecutionStatus.IDLE;
                            Message = "";
                            return;
                        }
                        _glassModelData.AnalysisOptions = analysisOptions;
                    }

                    //Verify interlayer shear module overrides
                    if (_glassModelData.Combinations.Count > 0)
                    {
                        // Checked only when there is at least one combination and at least one
                        // layer.
                        if (_glassModelData.Stratigraphy.Count > 0)
                        {
                            var countInterlayers = _glassModelData.Stratigraphy.CountInterlayers;
                            InterlayerMaterial[] interlayersMaterials;
                            int currentLayer;
                            // Resolves the material of every interlayer and reports the layer
                            // whose material is wrong.
                            if (!LoadCombinationShearComponent.GetInterlayersMaterials(_glassModelData.Stratigraphy, out interlayersMaterials, out currentLayer))
                            {
                                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Wrong material for interlayer at layer {currentLayer}.");
                                _status = ExecutionStatus.IDLE;
                                Message = "";
                                return;
                            }

                            for (int i = 0; i < _glassModelData.Combinations.Count; i++)
                            {
                                var combination = _glassModelData.Combinations[i];
                                var shearOverridesCount = combination.InterlayersShearModulesOverride.Length;
                                // A combination with no shear-modulus overrides gets them computed
                                // from the loads, reference temperatures and interlayer materials.
                                // Overrides supplied by the user must have one entry per
                                // interlayer, so 3 interlayers need exactly 3 values.
                                if (shearOverridesCount == 0 && countInterlayers > 0)
                                {
                                    if (!LoadCombinationShearComponent.SetShearOverrides(_glassModelData.Loads, _glassModelData.ReferenceTemperatures,
                                        countInterlayers, interlayersMaterials, combination, out string? message))
                                    {
                                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
                                        _status = ExecutionStatus.IDLE;
                                        Message = "";
                                        return;
                                    }
                                }
                                else if (shearOverridesCount != 0 && shearOverridesCount != countInterlayers)
                                {
                                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid interlayer shear overrides size, there are {countInterlayers} interlayers.");
                                    _status = ExecutionStatus.IDLE;
                                    Message = "";
                                    return;
                                }
                            }
                        }
                    }

                    // Serialized before the limit check so the payload matches the model that is
                    // checked and sent.
                    string data = _glassModelData.ToJson();

                    // Old results are cleared so a save made while the request is in flight holds
                    // no results from a different model.
                    _analysisJsonResult = "";

                    //Check limits
                    if (!CheckAreLimitsMet(_glassModelData.Mesh.Vertices.Count, _glassModelData.Stratigraphy.Count, _glassModelData.Combinations.Count, _glassModelData.Stratigraphy.PackagesCount))
                        return;

                    //Updating status to waiting
                    Message = "Analyzing Glass";
                    // WAITING is set before the request starts so the re-solve below goes to the
                    // animation branch; SendAnalysis is not awaited and sets READY when it
                    // finishes.
                    _status = ExecutionStatus.WAITING;

                    //Sending the request
                    _ = SendAnalysis(data);
                    // Triggers the first WAITING solve, which starts the message animation.
                    ExpireSolution(true);
                }
                return;

            }
            catch (Exception e)
            {
                // Any exception while building the request, including bad casts and duplicate
                // keys, ends here and returns the component to IDLE.
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                _status = ExecutionStatus.IDLE;
                Message = "";
            }
            return;
        }

        /// <summary>
        /// Posts the JSON to the analysis endpoint with AnalysisTimeOutInSeconds and stores the
        /// status and body for the READY branch: the body goes to _responseMessage on failure or to
        /// _analysisJsonResult on success. Exceptions become status 0 with the exception text.
        /// </summary>
        public async Task SendAnalysis(string data)
        {
            try
            {
                using HttpResponseMessage response = await HttpClientFactory.PostAsync(GlassHopperLoader.AppsApiServerUri, GlassHopperLoader.AppsApiPath
                    + "GlassChecker/analysis", data, true, true, AnalysisTimeOutInSeconds);
                // The status is stored before the body is read, and both are written before READY
                // is set under the lock, so the READY solve sees a complete response.
                _responseStatus = (int)response.StatusCode;
                var responseString = await response.Content.ReadAsStringAsync();
                if (_responseStatus < 200 || _responseStatus > 299)
                {
                    _responseMessage = responseString;
                }
                else
                {
                    _analysisJsonResult = responseString;
                }
                // Changing the status and expiring under _lockObj keeps WaitingUpdate from seeing
                // WAITING and re-expiring after READY has been set.
                lock (_lockObj)
                {
                    _status = ExecutionStatus.READY;
                    ExpireSolution(true);
                }
                return;
            }
            catch (Exception e)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Exception: " + e.Message);
                lock (_lockObj)
                {
                    // Status 0 is outside 200 to 299, so the READY branch outputs "0 - Exception:
                    // ..." and shows Analysis Failed.
                    _responseStatus = 0;
                    _responseMessage = "Exception: " + e.Message;
                    _status = ExecutionStatus.READY;
                    Message = "";
                    ExpireSolution(true);
                }
                return;
            }
        }

        /// <summary>
        /// Waits half a second, builds the message with _waitingCounter mod 4 dots, advances the
        /// counter and re-expires only if still WAITING. Starting from 1 the messages carry 1, 2,
        /// 3, 0 dots and then repeat.
        /// </summary>
        public async Task WaitingUpdate()
        {
            // The delay paces the loop; without it each solve would immediately start another.
            await Task.Delay(500);
            string wStatus = "Analyzing Glass";
            for (int i = 0; i < _waitingCounter % 4; i++)
            {
                wStatus += ".";
            }
            _waitingCounter = (_waitingCounter + 1) % 4;
            lock (_lockObj)
            {
                // Once SendAnalysis has moved the state on, the loop stops and the counter is
                // reset so the next analysis starts with one dot.
                if (_status == ExecutionStatus.WAITING)
                {
                    Message = wStatus;
                    ExpireSolution(true);
                }
                else
                {
                    _waitingCounter = 1;
                }
            }
            return;
        }

        /// <summary>
        /// Saves the last results, the last model input and the plan limits as strings, so a
        /// reopened document can show results without running again.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("Results", _analysisJsonResult);
            writer.SetString("GlassModel", _glassModelData?.ToJson() ?? "");
            // Null limits serialize to the JSON literal null, which Read turns back into null.
            string limType = Newtonsoft.Json.JsonConvert.SerializeObject(_plansLimits);
            writer.SetString("PlansLimits", limType);
            return base.Write(writer);
        }

        /// <summary>
        /// Restores what Write saved; if there are saved results the component starts in READY, so
        /// the first solve after loading publishes them without contacting the server.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string glassModelJson = string.Empty;
            // An empty model is created first so _glassModelData is not null when no model was
            // saved.
            _glassModelData = new();
            if (reader.TryGetString("GlassModel", ref glassModelJson) && glassModelJson.Length > 0)
            {
                LoadCombinationComponent.EnsureKnownTypes(glassModelJson);
                _glassModelData = GlassAnalysisInput.FromJson(glassModelJson);
            }
            _analysisJsonResult = reader.GetString("Results");
            // An empty results string leaves the status unchanged, so nothing is published.
            if (_analysisJsonResult.Length > 0)
            {
                _responseStatus = (int)System.Net.HttpStatusCode.OK;
                _responseMessage = "Loaded last results";
                _status = ExecutionStatus.READY;
            }

            string limTypes = "";
            if (reader.TryGetString("PlansLimits", ref limTypes))
            {
                _plansLimits = JsonConvert.DeserializeObject<PlanLimitsDto>(limTypes);
            }
            else
            {
                // Documents without saved limits get a default PlanLimitsDto instead of null, so
                // CheckAreLimitsMet does not report failed limit collection for them.
                _plansLimits = new PlanLimitsDto();
            }

            return base.Read(reader);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override Bitmap Icon => Resources.Resources.AnalysisIcon;

    }
}
