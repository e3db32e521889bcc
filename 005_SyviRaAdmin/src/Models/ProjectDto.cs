/*
 * Data shapes the admin client uses for projects: the full project, a list row, a creation request
 * and a CAD variable-to-parameter binding. They carry values only. CadParameterBindingDto raises
 * change notifications through ObservableObject so bound editors refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using SyviRa.Core.Cad;
namespace SyviRa.Admin.Models;

public class ProjectDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? CadMasterPath { get; set; }
    public string? CadAssemblyMasterPath { get; set; }
    public Guid? GroupId { get; set; }
    /// <summary>
    /// Defaults to "SolidWorks" when no engine is supplied.
    /// </summary>
    public string CadEngine { get; set; } = "SolidWorks";
    public bool GeneratePart { get; set; } = true;
    /// <summary>
    /// Collections start empty rather than null, so callers can add entries without null checks.
    /// </summary>
    public Dictionary<string, CadEngineConfigurationDto> CadConfigurations { get; set; } = new();
    public List<CadParameterBindingDto> CadParameterBindings { get; set; } = new();
    public List<FusionDocumentSet> CadFusionDocumentSets { get; set; } = new();
    public int Status { get; set; }
    public bool PublicationActive { get; set; }
    public string? PublishedCustomerName { get; set; }
    public string? PublishedDomain { get; set; }
    public string? IconUrl { get; set; }
    public string? BundleUrl { get; set; }
    public string? ModelsPath { get; set; }
    public string? OutputPath { get; set; }
    public bool GenerateAssembly { get; set; }
    public bool GenerateDrawing { get; set; }
    public string? OutputFormats { get; set; }
    public bool NameByReferenceAndLot { get; set; }
    public int Version { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}

/// <summary>
/// A slimmer row for listings that adds PublishedAt and ModelInstancesCount and omits paths and CAD
/// settings.
/// </summary>
public class ProjectListItemDto
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int Status { get; set; }
    public bool PublicationActive { get; set; }
    public string? IconUrl { get; set; }
    public int Version { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? PublishedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public int ModelInstancesCount { get; set; }
}

/// <summary>
/// Has no Id, Version or timestamps. CadConfigurations and Description are nullable here, so a
/// request may omit them.
/// </summary>
public class CreateProjectRequest
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Dictionary<string, CadEngineConfigurationDto>? CadConfigurations { get; set; }
    public string? CadMasterPath { get; set; }
    public string? CadAssemblyMasterPath { get; set; }
    public Guid? GroupId { get; set; }
    public string? Description { get; set; }
    public string CadEngine { get; set; } = "SolidWorks";
    public List<CadParameterBindingDto> CadParameterBindings { get; set; } = new();
    public List<FusionDocumentSet> CadFusionDocumentSets { get; set; } = new();
    public string? IconUrl { get; set; }
    public string? ModelsPath { get; set; }
    public string? OutputPath { get; set; }
}

/// <summary>
/// SetProperty stores the value and raises PropertyChanged only when the new value differs from the
/// current one.
/// </summary>
public class CadParameterBindingDto : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private string _variable = string.Empty;
    private string _parameter = string.Empty;
    private string _unit = string.Empty;
    public string Variable { get => _variable; set => SetProperty(ref _variable, value); }
    public string Parameter { get => _parameter; set => SetProperty(ref _parameter, value); }
    public string Unit { get => _unit; set => SetProperty(ref _unit, value); }
}
