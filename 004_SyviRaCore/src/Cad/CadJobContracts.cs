/*
 * Records describing a CAD job, mapped to snake_case JSON keys through System.Text.Json
 * attributes; a job configuration carries a list of parameter bindings, each pairing a variable
 * with a parameter and a unit.
 */
using System.Text.Json.Serialization;

namespace SyviRa.Core.Cad;

public sealed record CadJobConfiguration
{
    [JsonPropertyName("master_path")]
    public string MasterPath { get; init; } = string.Empty;

    [JsonPropertyName("assembly_master_path")]
    public string? AssemblyMasterPath { get; init; }

    [JsonPropertyName("generate_drawing")]
    public bool GenerateDrawing { get; init; }

    /// <summary>
    /// The lists start as empty collections, so a payload that omits the key still yields an
    /// iterable list rather than null.
    /// </summary>
    [JsonPropertyName("fusion_document_sets")]
    public List<FusionDocumentSet> FusionDocumentSets { get; init; } = [];

    [JsonPropertyName("generate_assembly")]
    public bool GenerateAssembly { get; init; }

    [JsonPropertyName("models_path")]
    public string? ModelsPath { get; init; }

    [JsonPropertyName("parameter_bindings")]
    public List<CadParameterBinding> ParameterBindings { get; init; } = [];

    /// <summary>
    /// Unlike the other generate flags, which default to false, this one stays true when the key is
    /// absent.
    /// </summary>
    [JsonPropertyName("generate_native")]
    public bool GenerateNative { get; init; } = true;

    [JsonPropertyName("output_formats")]
    public string? OutputFormats { get; init; }
}

public sealed record CadParameterBinding
{
    [JsonPropertyName("variable")]
    public string Variable { get; init; } = string.Empty;

    [JsonPropertyName("parameter")]
    public string Parameter { get; init; } = string.Empty;

    /// <summary>
    /// Falls back to "mm" when the JSON omits the unit.
    /// </summary>
    [JsonPropertyName("unit")]
    public string Unit { get; init; } = "mm";
}
