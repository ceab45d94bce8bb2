/*
 * Pairs a glass analysis input with its output and serializes the pair to JSON.
 */
using Galreren.Geometry.Meshes;
using GlassHopper.Definitions.Apps;
using Newtonsoft.Json;

namespace GlassHopper.Definitions;

public class GlassReportInput
{
    public GlassAnalysisInput GlassInput { get; set; }
    public GlassAnalysisOutput GlassOutput { get; set; }

    public GlassReportInput(GlassAnalysisInput glassAnalysisInput, GlassAnalysisOutput glassAnalysisOutput)
    {
        GlassInput = glassAnalysisInput;
        GlassOutput = glassAnalysisOutput;
    }

    /// <summary>
    /// Leaves both properties null until they are set.
    /// </summary>
    public GlassReportInput()
    {
    }

    public string ToJson()
    {
        // Auto adds type names only where a runtime type differs from its declared type, and
        // looping references are skipped rather than throwing.
        JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
        // Values this converter accepts are written by it instead of by default serialization.
        jsonSettings.Converters.Add(new GraphicMeshJsonConverter());
        return JsonConvert.SerializeObject(this, jsonSettings);
    }
}
