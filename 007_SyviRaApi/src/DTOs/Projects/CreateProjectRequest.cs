/*
 * Carries the body of a project-creation request, whose data-annotation limits are checked by
 * model validation before an action runs, plus the CAD engine, master paths, configurations,
 * parameter bindings and output path for the configurator.
 */
using SyviRa.Core.Cad;
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>
/// Request to create a new project
/// </summary>
public class CreateProjectRequest
{
    /// <summary>
    /// Required rejects empty strings by default, so the string.Empty initializer still fails
    /// validation when Code is omitted.
    /// </summary>
    [Required(ErrorMessage = "Code is required")]
    [StringLength(50, ErrorMessage = "Code cannot exceed 50 characters")]
    public string Code { get; set; } = string.Empty;

    [Required(ErrorMessage = "Name is required")]
    [StringLength(200, ErrorMessage = "Name cannot exceed 200 characters")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// GroupId is nullable so Required can catch a missing value; a plain Guid would default to
    /// Guid.Empty and pass.
    /// </summary>
    [Required(ErrorMessage = "GroupId is required")]
    public Guid? GroupId { get; set; }

    [StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
    public string? Description { get; set; }

    public string? IconUrl { get; set; }

    [StringLength(500, ErrorMessage = "ModelsPath cannot exceed 500 characters")]
    public string? ModelsPath { get; set; }

    // Configurator: CAD engine, master and output path.
    public string CadEngine { get; set; } = "SolidWorks";
    /// <summary>
    /// The list initializers leave omitted collections empty rather than null.
    /// </summary>
    public System.Collections.Generic.List<FusionDocumentSet> CadFusionDocumentSets { get; set; } = new();
    public string? CadMasterPath { get; set; }
    public string? CadAssemblyMasterPath { get; set; }
    /// <summary>
    /// Unlike the lists, CadConfigurations has no initializer and stays null when omitted.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, CadEngineConfiguration>? CadConfigurations { get; set; }
    public System.Collections.Generic.List<CadParameterBinding> CadParameterBindings { get; set; } = new();
    [StringLength(500, ErrorMessage = "OutputPath cannot exceed 500 characters")]
    public string? OutputPath { get; set; }
}
