using SyviRa.Api.Controllers;

namespace SyviRa.Api.DTOs.LookupTables;

/// <summary>Request payload used to create a lookup table.</summary>
public class CreateLookupTableRequest
{
    /// <summary>Unique name within the model.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Serialized table data; ignored when <see cref="SqlSource"/> is present.</summary>
    public string DataJson { get; set; } = "[]";

    /// <summary>Optional summary description.</summary>
    public string? Description { get; set; }

    /// <summary>When set, the table data is read from an external SQL Server table.</summary>
    public SqlTableImportRequest? SqlSource { get; set; }
}
