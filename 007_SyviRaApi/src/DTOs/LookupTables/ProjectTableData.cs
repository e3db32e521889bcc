using System.ComponentModel.DataAnnotations;
using System.Text.Json.Nodes;

namespace SyviRa.Api.DTOs.LookupTables;

/// <summary>
/// Résultat brut d'une lecture de table exposée a un projet via la façade
/// <c>IProjectTableService</c>. <see cref="Rows"/> contient les lignes telles que renvoyées
/// par PostgreSQL (objets dynamiques, une clé par nom de colonne).
/// </summary>
public sealed record ProjectTableData(
    string Alias,
    JsonArray Rows,
    bool CanRead,
    bool CanUpdate,
    bool CanInsert,
    bool CanDelete,
    string[] ReadOnlyColumns,
    string[] PrimaryKeyColumns,
    ProjectTableColumn[] Columns);

/// <summary>
/// Métadonnées d'une colonne d'une table projet (alias logique).
/// </summary>
public sealed record ProjectTableColumn(string Name, bool ReadOnly, bool PrimaryKey);

/// <summary>
/// Corps de requête pour les endpoints d'écriture (POST/PUT/DELETE) sur une table projet.
/// </summary>
public sealed class ProjectTableMutation
{
    /// <summary>
    /// Row is required for every write; it defaults to an empty object, so an absent body
    /// deserializes to an empty row rather than null.
    /// </summary>
    [Required]
    public JsonObject Row { get; set; } = new();

    /// <summary>
    /// Original is optional and stays null when the client sends no prior values for the row.
    /// </summary>
    public JsonObject? Original { get; set; }
}
