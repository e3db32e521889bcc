using System.Net.Http.Json;
using System.Text.Json;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Describes a rule variable: its name, type, default value, whether it is
/// an input, and an optional formula.
/// </summary>
public sealed record VariableDefinition
{
    /// <summary>
    /// Name, Type and Formula are never null; a missing Name or Type stays an empty string, while
    /// absent DefaultValue and Formula stay null.
    /// </summary>
    public string Name { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public object? DefaultValue { get; init; }
    public bool IsInput { get; init; }
    public string? Formula { get; init; }
}
