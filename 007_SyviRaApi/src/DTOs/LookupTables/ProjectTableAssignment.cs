using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.LookupTables;

/// <summary>Association between a project and a lookup table with per-access flags.</summary>
public sealed class ProjectTableAssignment
{
    /// <summary>Identifier of the lookup table.</summary>
    public int LookupTableId { get; set; }

    /// <summary>Alias used by the model rules engine.</summary>
    [Required]
    [StringLength(100)]
    public string Alias { get; set; } = "";

    /// <summary>Allows read access (defaults to true).</summary>
    public bool CanRead { get; set; } = true;

    /// <summary>Allows row updates.</summary>
    public bool CanUpdate { get; set; }

    /// <summary>Allows row insertion.</summary>
    public bool CanInsert { get; set; }

    /// <summary>Allows row deletion.</summary>
    public bool CanDelete { get; set; }

    /// <summary>Records generation events into the table.</summary>
    public bool RecordOnGenerate { get; set; }

    /// <summary>Destination column written with the customer of the configurator session.</summary>
    [StringLength(128)]
    public string? RecordCustomerColumn { get; set; }

    /// <summary>Destination column written with the lot number of the generation.</summary>
    [StringLength(128)]
    public string? RecordLotColumn { get; set; }

    /// <summary>Destination column written with the generation token/output reference.</summary>
    [StringLength(128)]
    public string? RecordOutputColumn { get; set; }

    /// <summary>Destination column written with the generation timestamp.</summary>
    [StringLength(128)]
    public string? RecordDateColumn { get; set; }
}
