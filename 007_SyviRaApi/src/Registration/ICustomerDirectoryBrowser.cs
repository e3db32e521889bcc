namespace SyviRa.Api.Registration;

/// <summary>
/// Browses a customer's directory: the databases it holds, their objects and the columns of a source.
/// </summary>
public interface ICustomerDirectoryBrowser
{
    /// <summary>
    /// Every call takes its own connection string, so the browser holds no connection between
    /// calls.
    /// </summary>
    Task<IReadOnlyList<string>> GetDatabasesAsync(string connectionString, CancellationToken ct);

    Task<IReadOnlyList<DirectoryObject>> GetObjectsAsync(string connectionString, CancellationToken ct);

    /// <summary>
    /// source names the object whose columns are listed.
    /// </summary>
    Task<IReadOnlyList<DirectoryColumn>> GetColumnsAsync(string connectionString, string source,
        CancellationToken ct);
}
