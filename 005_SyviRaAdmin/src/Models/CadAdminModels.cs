/*
 * Defines the data shapes the admin side exchanges for CAD engine bindings, captured CAD models
 * with their dimensions, features and custom properties, and customer registration settings that
 * name a connection string, a view and its columns. Child rows hold a CapturedModelId Guid that
 * matches a model's Id. The small Update...Request classes carry only the default value being
 * changed. The two records build display strings from their own fields.
 */
using System.Collections.Generic;

namespace SyviRa.Admin.Models;

public sealed class UpdateCadParameterBindingsRequest
{
    public string CadEngine { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so callers can add bindings without a null check.
    /// </summary>
    public List<CadParameterBindingDto> ParameterBindings { get; set; } = [];
}

public sealed class CadMasterArchiveDto
{
    public string CadMasterPath { get; set; } = string.Empty;
    public string ModelsPath { get; set; } = string.Empty;
}

public class CapturedModelDto
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public string RelativePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string DocumentType { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    public bool IsMaster { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// A plain count carried with the model, not the dimension rows themselves.
    /// </summary>
    public int DimensionsCount { get; set; }
}

public class CapturedDimensionDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public double DefaultValue { get; set; }
    /// <summary>
    /// Defaults to "mm" when no unit is set, the same default DimensionRuleDto uses.
    /// </summary>
    public string Unit { get; set; } = "mm";
    public string? SketchName { get; set; }
    public string? FeatureName { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class CapturedFeatureDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string FeatureType { get; set; } = string.Empty;
    public bool DefaultSuppressed { get; set; }
    /// <summary>
    /// Null when no operation options are attached; UpdateFeatureDefaultRequest carries the same
    /// nullable type.
    /// </summary>
    public OperationOptionsDto? OperationOptions { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class UpdateDimensionDefaultRequest
{
    public double DefaultValue { get; set; }
}

public class UpdateFeatureDefaultRequest
{
    public bool DefaultSuppressed { get; set; }
    public OperationOptionsDto? OperationOptions { get; set; }
}

public class CapturedCustomPropertyDto
{
    public Guid Id { get; set; }
    public Guid CapturedModelId { get; set; }
    public string SwName { get; set; } = string.Empty;
    public string Alias { get; set; } = string.Empty;
    public string? Configuration { get; set; }
    /// <summary>
    /// Starts as "Text" unless a type is assigned.
    /// </summary>
    public string PropertyType { get; set; } = "Text";
    public string? DefaultValue { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class UpdateCustomPropertyDefaultRequest
{
    public string? DefaultValue { get; set; }
}

public sealed class CustomerRegistrationSettings
{
    public bool Enabled { get; set; }
    public string View { get; set; } = "";
    public string TaxIdColumn { get; set; } = "";
    public string NameColumn { get; set; } = "";
    public string NumberColumn { get; set; } = "";
    public string EmailColumn { get; set; } = "";
    public Guid CustomerGroupId { get; set; }
    /// <summary>
    /// CustomerRegistrationSettingsResponse pairs these settings with a separate
    /// ConnectionConfigured flag.
    /// </summary>
    public string ConnectionString { get; set; } = "";
}

public sealed class CustomerRegistrationSettingsResponse
{
    public CustomerRegistrationSettings Settings { get; set; } = new();
    public bool ConnectionConfigured { get; set; }
}

public sealed record CustomerRegistrationTestRequest(
    CustomerRegistrationSettings Settings,
    string TaxId);

public sealed class RegistrationMessage
{
    /// <summary>
    /// Starts as "operationError", so a message built without setting Code still reports that code.
    /// </summary>
    public string Code { get; set; } = "operationError";
    public string Message { get; set; } = "";
}

public sealed record RegistrationDirectoryObject(
    string Schema,
    string Name,
    string Kind)
{
    /// <summary>
    /// Joins schema and name with a dot; Schema "dbo" and Name "Clientes" give "dbo.Clientes", and
    /// Kind plays no part.
    /// </summary>
    public string Value => $"{Schema}.{Name}";
}

public sealed record RegistrationDirectoryColumn(
    string Name,
    string DataType)
{
    /// <summary>
    /// Puts the type in parentheses after the name; Name "Email" and DataType "nvarchar" give
    /// "Email (nvarchar)".
    /// </summary>
    public string Label => $"{Name} ({DataType})";
}

public sealed record RegistrationColumnsRequest(string Source);
