namespace SyviRa.Core.Entities;

/// <summary>
/// A table of rows kept as a JSON array. Its Id is an int, unlike the other entities.
/// </summary>
public class LookupTable
{
    public int Id { get; set; }
    public Guid? GroupId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string DataJson { get; set; } = "[]";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>
/// A project's access to one lookup table under an alias. With RecordOnGenerate, each finished
/// job inserts a row, writing the customer, lot, output folder and date into the named columns.
/// </summary>
public class ProjectTableAccess
{
    public Guid ProjectId { get; set; }
    public int LookupTableId { get; set; }
    public string Alias { get; set; } = string.Empty;
    public bool CanRead { get; set; } = true;
    public bool CanUpdate { get; set; }
    public bool CanInsert { get; set; }
    public bool CanDelete { get; set; }
    public bool RecordOnGenerate { get; set; }
    public string? RecordCustomerColumn { get; set; }
    public string? RecordLotColumn { get; set; }
    public string? RecordOutputColumn { get; set; }
    public string? RecordDateColumn { get; set; }
}
