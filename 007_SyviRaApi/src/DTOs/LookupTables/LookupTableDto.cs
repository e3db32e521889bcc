using System;

namespace SyviRa.Api.DTOs.LookupTables;

/// <summary>Represents a lookup table (ND table).</summary>
public class LookupTableDto
{
    /// <summary>Lookup table identifier.</summary>
    public int Id { get; set; }

    /// <summary>Unique name within the model.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Serialized table data.</summary>
    public string DataJson { get; set; } = "[]";

    /// <summary>Optional summary description.</summary>
    public string? Description { get; set; }

    /// <summary>Date the record was created.</summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>Date of the last update.</summary>
    public DateTime? UpdatedAt { get; set; }
}
