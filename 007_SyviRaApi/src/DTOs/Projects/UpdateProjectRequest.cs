using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SyviRa.Core.Cad;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>
/// Request payload to update project data, including <c>GeneratePart</c>, <c>GenerateAssembly</c>, and <c>GenerateDrawing</c>.
/// </summary>
public class UpdateProjectRequest
{
    /// <summary>Display name of the project.</summary>
    [Required(ErrorMessage = "Name is required")]
    [StringLength(200, ErrorMessage = "Name cannot exceed 200 characters")]
    public string Name { get; set; } = string.Empty;

    /// <summary>Optional summary description.</summary>
    [StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
    public string? Description { get; set; }

    /// <summary>Optional public icon URL rendered in the portal.</summary>
    public string? IconUrl { get; set; }

    /// <summary>Optional outcome bundle URL exposed in the portal.</summary>
    public string? BundleUrl { get; set; }

    /// <summary>Optional legacy models path relative to AppPaths.Shared.</summary>
    [StringLength(500, ErrorMessage = "ModelsPath cannot exceed 500 characters")]
    public string? ModelsPath { get; set; }

    /// <summary>Default CAD engine for this project.</summary>
    public string? CadEngine { get; set; }

    /// <summary>
    /// System.Text.Json calls a setter only for properties present in the payload, so the backing
    /// field lets the setter record presence. An absent property keeps the current value, while an
    /// explicit null still runs the setter and counts as specified.
    /// </summary>
    private string? _cadMasterPath;
    /// <summary>Optional default CAD model path relative to AppPaths.Shared.</summary>
    public string? CadMasterPath
    {
        get => _cadMasterPath;
        set
        {
            _cadMasterPath = value;
            // An explicit null also sets this flag, which is what separates clearing the path from
            // leaving it untouched. Any assignment in code, including an object initializer, sets
            // it too.
            CadMasterPathSpecified = true;
        }
    }

    /// <summary>True when <see cref="CadMasterPath"/> was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool CadMasterPathSpecified { get; private set; }

    /// <summary>
    /// Same presence tracking as CadMasterPath, kept separate so the part and assembly paths can be
    /// updated on their own.
    /// </summary>
    private string? _cadAssemblyMasterPath;
    /// <summary>Optional default CAD assembly model path relative to AppPaths.Shared.</summary>
    public string? CadAssemblyMasterPath
    {
        get => _cadAssemblyMasterPath;
        set
        {
            _cadAssemblyMasterPath = value;
            CadAssemblyMasterPathSpecified = true;
        }
    }

    /// <summary>True when <see cref="CadAssemblyMasterPath"/> was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool CadAssemblyMasterPathSpecified { get; private set; }

    /// <summary>
    /// Same presence tracking as the master paths. An explicit empty list is specified, unlike an
    /// omitted property, which leaves both the list null and the flag false.
    /// </summary>
    private List<FusionDocumentSet>? _cadFusionDocumentSets;
    /// <summary>CAD document sets visible from this project.</summary>
    public List<FusionDocumentSet>? CadFusionDocumentSets
    {
        get => _cadFusionDocumentSets;
        set
        {
            _cadFusionDocumentSets = value;
            // Raised even for null, so null means "clear" rather than "keep" whenever this flag is
            // true.
            CadFusionDocumentSetsSpecified = true;
        }
    }

    /// <summary>True when <see cref="CadFusionDocumentSets"/> was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool CadFusionDocumentSetsSpecified { get; private set; }

    /// <summary>Optional explicit CAD parameter bindings configured in project masters.</summary>
    public List<CadParameterBinding>? CadParameterBindings { get; set; }

    /// <summary>Special symbol definition keyed by CAD engine.</summary>
    public Dictionary<string, CadEngineConfiguration>? CadConfigurations { get; set; }

    /// <summary>Optional output base path for new instance workspaces.</summary>
    [StringLength(500, ErrorMessage = "OutputPath cannot exceed 500 characters")]
    public string? OutputPath { get; set; }

    /// <summary>
    /// The true default applies only when the payload omits generatePart, and GeneratePartSpecified
    /// then stays false, so the caller can tell "absent" from an explicit false or true.
    /// </summary>
    private bool _generatePart = true;
    /// <summary>Optional update for part generation.</summary>
    public bool GeneratePart
    {
        get => _generatePart;
        set { _generatePart = value; GeneratePartSpecified = true; }
    }

    /// <summary>
    /// Defaults to false without marking it specified, so an omitted flag is not read as a request
    /// to turn assembly generation off.
    /// </summary>
    private bool _generateAssembly;
    /// <summary>Optional update for assembly generation.</summary>
    public bool GenerateAssembly
    {
        get => _generateAssembly;
        set { _generateAssembly = value; GenerateAssemblySpecified = true; }
    }

    /// <summary>
    /// Same as assembly generation: an omitted flag keeps its false default with the flag unset.
    /// </summary>
    private bool _generateDrawing;
    /// <summary>Optional update for drawing generation.</summary>
    public bool GenerateDrawing
    {
        get => _generateDrawing;
        set { _generateDrawing = value; GenerateDrawingSpecified = true; }
    }

    /// <summary>True when part-generation was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool GeneratePartSpecified { get; private set; }

    /// <summary>True when assembly-generation was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool GenerateAssemblySpecified { get; private set; }

    /// <summary>True when drawing-generation was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool GenerateDrawingSpecified { get; private set; }

    /// <summary>
    /// An explicit null sets OutputFormatsSpecified, so null here can mean "clear formats" and must
    /// be read together with that flag.
    /// </summary>
    private string? _outputFormats;
    /// <summary>Optional update for output formats.</summary>
    public string? OutputFormats
    {
        get => _outputFormats;
        set { _outputFormats = value; OutputFormatsSpecified = true; }
    }

    /// <summary>True when output-formats was explicitly provided by the client.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool OutputFormatsSpecified { get; private set; }

    /// <summary>
    /// If true, generated CAD and PDF files are renamed as Reference_Lot.
    /// If null, the current project value is preserved.
    /// </summary>
    public bool? NameByReferenceAndLot { get; set; }
}
