/*
 * Entity for one project variable: its name, label, type, default, optional expression and flags,
 * linked back to its owning project.
 */
using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

/// <summary>
/// A project variable. A non-empty Expression makes it computed; variables are evaluated in
/// EvaluationOrder.
/// </summary>
public class Variable
{
    public Guid Id { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; } = null!;
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Description { get; set; }
    public VariableType Type { get; set; }
    /// <summary>
    /// Both DefaultValue and Expression are stored as text, whatever Type says.
    /// </summary>
    public string? DefaultValue { get; set; }
    public string? Expression { get; set; }
    public bool IsRequired { get; set; }
    public bool IsReadOnly { get; set; }
    /// <summary>
    /// This is a plain number that nothing here keeps unique, so two variables can share the same
    /// value.
    /// </summary>
    public int EvaluationOrder { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
