using SyviRa.Core.Operations;

namespace SyviRa.Api.DTOs.Captures;

/// <summary>
/// Input for registering a captured model (the add-in's CreateCapturedModelDto).
/// </summary>
public class CreateCapturedModelDto
{
    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    public string DocumentType { get; set; } = "Part";
    public bool IsMaster { get; set; }
}

/// <summary>
/// Input for adding a captured feature (the add-in's CreateCapturedFeatureDto).
/// </summary>
public class CreateCapturedFeatureDto
{
    public Guid CapturedModelId { get; set; }
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string FeatureType { get; set; } = string.Empty;
    public bool DefaultSuppressed { get; set; }
    public OperationOptions? OperationOptions { get; set; }
}

/// <summary>
/// Input for storing a custom property (the add-in's CreateCapturedCustomPropertyDto).
/// </summary>
public class CreateCapturedCustomPropertyDto
{
    public Guid CapturedModelId { get; set; }
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    public string PropertyType { get; set; } = "Text";
    public string? DefaultValue { get; set; }
}

/// <summary>
/// Read shape of a replacement model; Paths is the decoded PathsJson.
/// </summary>
public class CapturedReplacementModelDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<string> Paths { get; set; } = new();
    public DateTime CreatedAt { get; set; }
}

public class CreateCapturedReplacementModelDto
{
    public string Token { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<string> Paths { get; set; } = new();
}
