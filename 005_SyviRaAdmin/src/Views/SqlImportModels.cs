using System.Windows;

namespace SyviRa.Admin.Views;

/// <summary>
/// Tabla o vista SQL disponible para importar.
/// </summary>
public sealed record SqlImportTable(string Schema, string Name, string ObjectType = "BASE TABLE")
{
    /// <summary>
    /// Re-declared with init so that copies made with with-expressions can change single fields.
    /// </summary>
    public string Schema { get; init; } = Schema;
    public string Name { get; init; } = Name;
    public string ObjectType { get; init; } = ObjectType;
    /// <summary>
    /// Only the exact string "VIEW" counts; any other object type is labelled as a table.
    /// </summary>
    public bool IsView => ObjectType == "VIEW";
    /// <summary>
    /// The kind word is looked up when the label is read, so it follows the current resources.
    /// </summary>
    public string Label => $"{Schema}.{Name} ({UiText.Get(IsView ? "SqlImport_ViewKind" : "SqlImport_TableKind")})";
    public override string ToString() => Label;
}

/// <summary>
/// Origen enlazado a una tabla de SQL Server.
/// </summary>
public sealed record SqlTableSourceInfo(bool Linked, string Server, string Database, string Schema, string Table, string[]? ReadOnlyColumns = null);

/// <summary>
/// Petición para guardar cambios editados desde la grilla sobre una tabla SQL enlazada.
/// </summary>
public sealed record SqlTableEditRequest(string OriginalJson, string DataJson);

/// <summary>
/// Resultado de un import SQL -> SyviRa: el JSON generado y el número de filas.
/// </summary>
public sealed record SqlImportResult(string DataJson, int RowCount);

/// <summary>
/// Perfil de conexión con nombre.
/// </summary>
public sealed class SqlConnectionProfile
{
    /// <summary>
    /// Defaults avoid null values when a profile is created or loaded with fields missing.
    /// </summary>
    public string Name { get; set; } = "";
    public SqlImportConnection Connection { get; set; } = new();
}

/// <summary>
/// Perfil ya existente, expuesto como objeto seleccionable.
/// </summary>
public sealed record SqlProfileSummary(string Name, string Server, string Database, string User)
{
    /// <summary>
    /// Lists and combo boxes show only the profile name.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// Parámetros de conexión editados por el usuario.
/// </summary>
public sealed class SqlImportConnection
{
    public string Server { get; set; } = "";
    public string Database { get; set; } = "";
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    /// <summary>
    /// Encryption is on by default; trusting the server certificate and integrated security are
    /// off.
    /// </summary>
    public bool Encrypt { get; set; } = true;
    public bool TrustServerCertificate { get; set; }
    public bool IntegratedSecurity { get; set; }
    public string Schema { get; set; } = "";
    public string Table { get; set; } = "";
}
