using SyviRa.Core.Cad;

namespace SyviRa.Api.DTOs.Projects;

/// <summary>Request payload to replace project-level CAD parameter bindings for one engine.</summary>
public sealed class UpdateCadParameterBindingsRequest
{
    /// <summary>Target CAD engine whose bindings will be replaced.</summary>
    public string CadEngine { get; set; } = string.Empty;

    /// <summary>Bindings exposed by this project for the selected CAD engine.</summary>
    public List<CadParameterBinding> ParameterBindings { get; set; } = new();
}
