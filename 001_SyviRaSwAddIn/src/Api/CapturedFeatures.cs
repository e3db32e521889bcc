using System;

namespace SyviRa.SwAddIn.Api
{
    /// <summary>
    /// Request DTO for adding a captured feature to a model.
    /// </summary>
    public record CreateCapturedFeatureDto(
        Guid CapturedModelId,
        string SwName,
        string? Alias,
        string FeatureType,
        bool DefaultSuppressed,
        OperationOptionsDto? OperationOptions = null);

    /// <summary>
    /// Response DTO for a captured custom property.
    /// </summary>
    public record CapturedCustomPropertyDto(
        Guid Id,
        Guid CapturedModelId,
        string SwName,
        string? Alias,
        string Configuration,
        string PropertyType,
        string DefaultValue,
        DateTime CreatedAt);

    /// <summary>
    /// Request DTO for storing a custom property on a captured model. It carries the same fields as
    /// CapturedCustomPropertyDto, minus Id and CreatedAt, which only appear on the returned
    /// property.
    /// </summary>
    public record CreateCapturedCustomPropertyDto(
        Guid CapturedModelId,
        string SwName,
        string? Alias,
        string Configuration,
        string PropertyType,
        string DefaultValue);
}
