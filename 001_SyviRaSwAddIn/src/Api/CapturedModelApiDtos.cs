/*
 * Immutable records that carry captured models and their dimensions; the create records lack the
 * Id and CreatedAt fields that CapturedDimensionDto carries.
 */
using System;

namespace SyviRa.SwAddIn.Api;

public record CreateCapturedModelDto(
    string RelativePath,
    string DisplayName,
    string Configuration,
    string DocumentType,
    bool IsMaster);

/// <summary>
/// CapturedModelId ties each dimension to one captured model, and Unit is a plain string kept
/// beside DefaultValue.
/// </summary>
public record CapturedDimensionDto(
    Guid Id,
    Guid CapturedModelId,
    string SwName,
    string Alias,
    string SketchName,
    string FeatureName,
    double DefaultValue,
    string Unit,
    DateTime CreatedAt);

public record CreateCapturedDimensionDto(
    Guid CapturedModelId,
    string SwName,
    string Alias,
    string SketchName,
    string FeatureName,
    double DefaultValue,
    string Unit);
