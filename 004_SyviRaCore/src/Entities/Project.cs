/*
 * Entity for a configurable product: its identity and status, its CAD generation settings, its
 * publication and grant, and its variables and model instances. A new project starts at version 1
 * with the SolidWorks engine, part generation on, and assembly and drawing generation off.
 */
using SyviRa.Core.Cad;
using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

/// <summary>
/// A configurable product. Version is raised on each publish; the Published* columns hold the
/// publication and its configurator grant, and are cleared on unpublish. The Cad* columns hold the
/// active engine's settings, with every engine's profile kept in CadConfigurationsJson.
/// </summary>
public class Project
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ProjectStatus Status { get; set; }
    public Guid? GroupId { get; set; }
    /// <summary>
    /// Null when GroupId is null, and also when the workspace was not loaded with the project.
    /// </summary>
    public Group? Group { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public int Version { get; set; } = 1;
    public string? IconUrl { get; set; }
    public string? BundleUrl { get; set; }

    public string CadEngine { get; set; } = CadEngines.SolidWorks;
    public string? CadMasterPath { get; set; }
    public string? CadAssemblyMasterPath { get; set; }
    /// <summary>
    /// Bindings and document sets default to an empty JSON array, while CadConfigurationsJson
    /// defaults to an empty object that holds one profile per engine.
    /// </summary>
    public string CadParameterBindingsJson { get; set; } = "[]";
    public string CadFusionDocumentSetsJson { get; set; } = "[]";
    public string CadConfigurationsJson { get; set; } = "{}";
    /// <summary>
    /// With the defaults below, a new project generates only the part until assembly or drawing
    /// output is switched on.
    /// </summary>
    public bool GeneratePart { get; set; } = true;
    public bool GenerateAssembly { get; set; }
    public bool GenerateDrawing { get; set; }
    public string? OutputFormats { get; set; }
    public string? ModelsPath { get; set; }
    public string? OutputPath { get; set; }
    public bool NameByReferenceAndLot { get; set; }

    /// <summary>
    /// These columns are all nullable, so an unpublished project has every one of them null.
    /// </summary>
    public DateTime? PublishedAt { get; set; }
    public string? PublishedCustomerName { get; set; }
    public string? PublishedDomain { get; set; }
    public Guid? PublishedReservationId { get; set; }
    public Guid? PublishedGrantAccountId { get; set; }
    public Guid? PublishedGrantInstallationId { get; set; }
    public DateTime? PublishedGrantValidUntil { get; set; }
    public string? PublishedGrantSignature { get; set; }

    /// <summary>
    /// Both collections start as empty lists rather than null, so items can be added to a new
    /// project at once.
    /// </summary>
    public ICollection<Variable> Variables { get; set; } = new List<Variable>();
    public ICollection<ModelInstance> ModelInstances { get; set; } = new List<ModelInstance>();
}
