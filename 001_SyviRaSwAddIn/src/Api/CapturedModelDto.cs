using System;

namespace SyviRa.SwAddIn.Api;

/// <summary>
/// Record DTO para CapturedModel.
/// </summary>
public record CapturedModelDto(
    Guid Id,
    Guid ProjectId,
    string RelativePath,
    string DisplayName,
    string Configuration,
    string DocumentType,
    bool IsMaster,
    DateTime CreatedAt,
    int DimensionsCount
);
