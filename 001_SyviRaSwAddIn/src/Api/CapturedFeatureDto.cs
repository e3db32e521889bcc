/*
 * Value-equal record holding a feature's ids, names, type, suppression flag and creation time.
 */
namespace SyviRa.SwAddIn.Api;

/// <summary>
/// OperationOptions is optional and is null when callers omit it.
/// </summary>
public record CapturedFeatureDto(
    Guid Id,
    Guid CapturedModelId,
    string SwName,
    string Alias,
    string FeatureType,
    bool DefaultSuppressed,
    DateTime CreatedAt,
    OperationOptionsDto OperationOptions = null);
