/*
 * Plain data holders for what one document is produced from: project, model instance, user, three
 * variable dictionaries and an output path. No logic links the parts, so each reference may be
 * left null.
 */
namespace SyviRa.Documents.Models;

public class DocumentContext
{
    public ProjectInfo? Project { get; set; }
    public ModelInstanceInfo? ModelInstance { get; set; }
    public UserInfo? User { get; set; }
    /// <summary>
    /// The three dictionaries start empty rather than null, so lookups and additions need no null
    /// check unless a caller assigns null.
    /// </summary>
    public Dictionary<string, object?> InputVariables { get; set; } = new();
    public Dictionary<string, object?> ComputedVariables { get; set; } = new();
    public Dictionary<string, object?> Metadata { get; set; } = new();
    public string? OutputPath { get; set; }
}

public class ProjectInfo
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; } = string.Empty;
}

public class ModelInstanceInfo
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LotNumber { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
}

public class UserInfo
{
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Company { get; set; } = string.Empty;
    public string? Phone { get; set; } = string.Empty;
}
