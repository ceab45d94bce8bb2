/*
 * Gathers the inputs of one analysis job and converts them to and from JSON. The inputs are the
 * mesh, standard, stratigraphy, restraints, loads, combinations, spacer restraints, reference
 * temperatures and options. ToJson and FromJson build identical serializer settings, which is what
 * lets text written by one be read back by the other.
 */
#region

using System.Collections.Generic;
using Galreren.Geometry;
using Galreren.Geometry.Meshes;
using Galreren.Model.Combinations;
using Galreren.Model.Loads;
using Galreren.Model.Restrains;
using Galreren.Model.Sections.Glass;
using Galreren.Model.Standards;
using Newtonsoft.Json;

#endregion

namespace GlassHopper.Definitions.Apps;

public class GlassAnalysisInput
{
    #region Constructors

    /// <summary>
    /// The four lists start empty so callers can add to them at once. Mesh, Standard, Stratigraphy,
    /// ReferenceTemperatures and AnalysisOptions stay null until set.
    /// </summary>
    public GlassAnalysisInput()
    {
        _restrains = new List<GeometryRestrain>();
        _loads = new List<Load>();
        _combinations = new List<GlassCombination>();
        _spacerRestrains = new List<SpacerRestrain>();
    }

    #endregion


    #region Properties

    public Guid JobId
    {
        get => _jobId;
        set => _jobId = value;
    }

    public Mesh Mesh
    {
        get => _mesh;
        set => _mesh = value;
    }

    public Standard Standard
    {
        get => _standard;
        set => _standard = value;
    }

    public GlassPlateProperty Stratigraphy
    {
        get => _stratigraphy;
        set => _stratigraphy = value;
    }


    #region Restrains

    public List<GeometryRestrain> Restrains
    {
        get => _restrains;
        set => _restrains = value;
    }

    #endregion

    #region Loads

    public List<Load> Loads
    {
        get => _loads;
        set => _loads = value;
    }

    #endregion

    #region Combinations

    public List<GlassCombination> Combinations
    {
        get => _combinations;
        set => _combinations = value;
    }

    #endregion

    #region SpacerRestrains

    public List<SpacerRestrain> SpacerRestrains
    {
        get => _spacerRestrains;
        set => _spacerRestrains = value;
    }

    #endregion

    #region ReferenceTemperatures

    public ReferenceTemperatures ReferenceTemperatures
    {
        get => _referenceTemperatures;
        set => _referenceTemperatures = value;
    }

    #endregion

    #region AnalysisOptions

    public AnalysisOptions AnalysisOptions
    {
        get => _analysisOptions;
        set => _analysisOptions = value;
    }

    #endregion


    #endregion

    #region Methods

    public string ToJson()
    {
        var settings = new JsonSerializerSettings();
        // Auto writes a $type entry only where an object's runtime type differs from its declared
        // type, such as a subclass held in the list of Load. That entry lets the object
        // deserialize back as the same subclass.
        settings.TypeNameHandling = TypeNameHandling.Auto;
        // An object that refers back to one already being written is skipped instead of raising an
        // error.
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        settings.Converters.Add(new GraphicMeshJsonConverter());
        return JsonConvert.SerializeObject(this, settings);
    }

    public static GlassAnalysisInput FromJson(string json)
    {
        var settings = new JsonSerializerSettings();
        // These settings must stay identical to those in ToJson. Without the same type handling
        // and converter, $type entries and the mesh would not be read back as they were written.
        settings.TypeNameHandling = TypeNameHandling.Auto;
        settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
        settings.Converters.Add(new GraphicMeshJsonConverter());
        return JsonConvert.DeserializeObject<GlassAnalysisInput>(json, settings);
    }

    #endregion

    #region Private fields

    private Guid _jobId;

    private Mesh _mesh;

    private Standard _standard;

    private GlassPlateProperty _stratigraphy;

    private List<GeometryRestrain> _restrains;

    private List<Load> _loads;

    private List<GlassCombination> _combinations;

    private List<SpacerRestrain> _spacerRestrains;

    private ReferenceTemperatures _referenceTemperatures;

    private AnalysisOptions _analysisOptions;

    #endregion
}
