/*
 * Records for creating or updating a captured file format and for setting a feature's default
 * suppression.
 */
namespace SyviRa.SwAddIn.Api;

using System;

public record CreateCapturedFileFormatDto(
    Guid CapturedModelId,
    string Format,
    bool Enabled,
    string OptionsJson);

public record UpdateCapturedFileFormatDto(
    bool? Enabled,
    string OptionsJson);

public record UpdateFeatureDefaultRequest(
    bool DefaultSuppressed,
    OperationOptionsDto OperationOptions = null);
