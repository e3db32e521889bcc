using SyviRa.Core.Cad;
using SyviRa.Core.Enums;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>Full project DTO used for detail and create/update responses.</summary>
public class ProjectDto
{
    /// <summary>Project identifier.</summary>
    public Guid Id { get; set; }
    /// <summary>Reference code of the project.</summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>Display name of the project.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Optional summary description.</summary>
    public string? Description { get; set; }
    /// <summary>Current lifecycle status.</summary>
    public ProjectStatus Status { get; set; }
    /// <summary>Whether publication mode is currently active.</summary>
    public bool PublicationActive { get; set; }
    /// <summary>Optional public icon URL rendered in the portal.</summary>
    public string? IconUrl { get; set; }
    /// <summary>Optional outcome bundle URL exposed in the portal.</summary>
    public string? BundleUrl { get; set; }
    /// <summary>Optional legacy models path relative to AppPaths.Shared.</summary>
    public string? ModelsPath { get; set; }
    /// <summary>Optional default CAD model path relative to AppPaths.Shared.</summary>
    public string? CadMasterPath { get; set; }
    /// <summary>Optional default CAD assembly model path relative to AppPaths.Shared.</summary>
    public string? CadAssemblyMasterPath { get; set; }
    /// <summary>Special symbol definition keyed by selected CAD engine.</summary>
    public Dictionary<string, CadEngineConfiguration>? CadConfigurations { get; set; }
    /// <summary>Default CAD engine currently stored in the project.</summary>
    public string CadEngine { get; set; } = "SolidWorks";
    /// <summary>CAD document set ids associated with this project.</summary>
    public List<FusionDocumentSet> CadFusionDocumentSets { get; set; } = new();
    /// <summary>CAD parameter bindings exposed by this project.</summary>
    public List<CadParameterBinding> CadParameterBindings { get; set; } = new();
    /// <summary>Optional output base path where instances generate data.</summary>
    public string? OutputPath { get; set; }
    /// <summary>Whether the project generates part CAD outputs.</summary>
    public bool GeneratePart { get; set; }
    /// <summary>Whether the project generates assembly CAD outputs.</summary>
    public bool GenerateAssembly { get; set; }
    /// <summary>Whether the project generates drawing CAD outputs.</summary>
    public bool GenerateDrawing { get; set; }
    /// <summary>Serialized output formats selected for the project.</summary>
    public string? OutputFormats { get; set; }
    /// <summary>If true, generated CAD and PDF files are renamed as Reference_Lot.</summary>
    public bool NameByReferenceAndLot { get; set; }
    /// <summary>Monotonic model schema version for this project.</summary>
    public int Version { get; set; }
    /// <summary>Date the project was created.</summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>Optional date when publication was last activated.</summary>
    public DateTime? PublishedAt { get; set; }
    /// <summary>Optional public customer name.</summary>
    public string? PublishedCustomerName { get; set; }
    /// <summary>Optional public domain used by portal routing.</summary>
    public string? PublishedDomain { get; set; }
    /// <summary>Date of the last update.</summary>
    public DateTime UpdatedAt { get; set; }
    /// <summary>Number of variables defined in the model.</summary>
    public int VariablesCount { get; set; }
    /// <summary>Number of instances associated with the project.</summary>
    public int ModelInstancesCount { get; set; }
    /// <summary>User who created the project.</summary>
    public string CreatedBy { get; set; } = string.Empty;
}

/// <summary>Compact project DTO used by list endpoints.</summary>
public class ProjectListItemDto
{
    /// <summary>Project identifier.</summary>
    public Guid Id { get; set; }
    /// <summary>Reference code of the project.</summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>Display name of the project.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Optional summary description.</summary>
    public string? Description { get; set; }
    /// <summary>Current lifecycle status.</summary>
    public ProjectStatus Status { get; set; }
    /// <summary>Whether publication mode is currently active.</summary>
    public bool PublicationActive { get; set; }
    /// <summary>Optional public icon URL rendered in the portal.</summary>
    public string? IconUrl { get; set; }
    /// <summary>Monotonic model schema version for this project.</summary>
    public int Version { get; set; }
    /// <summary>Date the project was created.</summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>Optional date when publication was last activated.</summary>
    public DateTime? PublishedAt { get; set; }
    /// <summary>Optional public customer name.</summary>
    public string? PublishedCustomerName { get; set; }
    /// <summary>Optional public domain used by portal routing.</summary>
    public string? PublishedDomain { get; set; }
    /// <summary>Date of the last update.</summary>
    public DateTime UpdatedAt { get; set; }
    /// <summary>Number of instances associated with the project.</summary>
    public int ModelInstancesCount { get; set; }
}

/// <summary>Portal-facing project read model.</summary>
public class PublishedProjectDto
{
    /// <summary>Project identifier.</summary>
    public Guid Id { get; set; }
    /// <summary>Reference code of the project.</summary>
    public required string Code { get; set; }
    /// <summary>Display name of the project.</summary>
    public required string Name { get; set; }
    /// <summary>Summary description of the project.</summary>
    public required string Description { get; set; }
    /// <summary>Optional public icon URL rendered in the portal.</summary>
    public string? IconUrl { get; set; }
    /// <summary>Optional outcome bundle ZIP URL exposed in the portal.</summary>
    public string? BundleUrl { get; set; }
    /// <summary>True when Fusion Drawing-host DXF/SAT/STEP masters exist.</summary>
    public bool HasFusionDrawingMasters { get; set; }
    /// <summary>Selected CAD engine for this project.</summary>
    public string CadEngine { get; set; } = "SolidWorks";
    /// <summary>Monotonic model schema version for this project.</summary>
    public int Version { get; set; }
    /// <summary>Optional date when publication was last activated.</summary>
    public DateTime? PublishedAt { get; set; }
}

/// <summary>Portal-facing project execution details used to populate the configurator.</summary>
public class PublishedProjectDetailDto
{
    /// <summary>Project identifier.</summary>
    public Guid Id { get; set; }
    /// <summary>Reference code of the project.</summary>
    public required string Code { get; set; }
    /// <summary>Display name of the project.</summary>
    public required string Name { get; set; }
    /// <summary>Summary description of the project.</summary>
    public required string Description { get; set; }
    /// <summary>Optional public icon URL rendered in the portal.</summary>
    public string? IconUrl { get; set; }
    /// <summary>Optional outcome bundle ZIP URL exposed in the portal.</summary>
    public string? BundleUrl { get; set; }
    /// <summary>True when Fusion Drawing-host DXF/SAT/STEP masters exist.</summary>
    public bool HasFusionDrawingMasters { get; set; }
    /// <summary>Selected CAD engine for this project.</summary>
    public string CadEngine { get; set; } = "SolidWorks";
    /// <summary>Indicates if the project requests part generation.</summary>
    public bool GeneratePart { get; set; } = true;
    /// <summary>Indicates if the project requests assembly generation.</summary>
    public bool GenerateAssembly { get; set; }
    /// <summary>Indicates if the project requests drawing generation.</summary>
    public bool GenerateDrawing { get; set; }
    /// <summary>Serialized output formats selected for the project.</summary>
    public string? OutputFormats { get; set; }
    /// <summary>Monotonic model schema version for this project.</summary>
    public int Version { get; set; }
    /// <summary>Optional date when publication was last activated.</summary>
    public DateTime? PublishedAt { get; set; }
}

/// <summary>Request payload used to activate project publication.</summary>
/// <param name="CustomerName">Public customer name displayed in the portal.</param>
/// <param name="Domain">Public domain used for portal routing.</param>
public record PublishProjectRequest(string CustomerName, string Domain);
