using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.Models;

/// <summary>
/// A lookup table. Origin is the client's own label of where the rows come from (manual or a SQL
/// source); the API does not send it.
/// </summary>
public sealed class LookupTableDto : ObservableObject
{
    private string? _origin;

    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string DataJson { get; set; } = "[]";
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }

    [JsonIgnore]
    public string? Origin { get => _origin; set => SetProperty(ref _origin, value); }
}

public sealed class CreateLookupTableRequest
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Ignored by the API when <see cref="SqlSource"/> is set.
    /// </summary>
    public string DataJson { get; set; } = "[]";
    public string? Description { get; set; }
    public SqlImportConnection? SqlSource { get; set; }
}

public sealed class UpdateLookupTableRequest
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Ignored by the API when <see cref="SqlSource"/> is set.
    /// </summary>
    public string DataJson { get; set; } = "[]";
    public string? Description { get; set; }
    public SqlImportConnection? SqlSource { get; set; }
}
