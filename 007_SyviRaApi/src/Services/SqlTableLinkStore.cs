using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using SyviRa.Api.Controllers;
using SyviRa.Core.Configuration;

namespace SyviRa.Api.Services;

/// <summary>
/// The SQL Server link of each lookup table, shared by all users: one file per table id under
/// Storage:RootPath/Data/SqlTableLinks, encrypted through DataProtection (the connection holds
/// the SQL password). Gate(id) serialises the work on one table across requests.
/// </summary>
public sealed class SqlTableLinkStore(IOptions<StorageOptions> storage, IDataProtectionProvider protection)
{
    private static readonly ConcurrentDictionary<int, SemaphoreSlim> Gates = new();

    public static SemaphoreSlim Gate(int id) => Gates.GetOrAdd(id, _ => new SemaphoreSlim(1, 1));

    private string PathFor(int id) => Path.Combine(storage.Value.RootPath, "Data", "SqlTableLinks", id + ".protected");

    private IDataProtector Protector(int id) => protection.CreateProtector("SyviRa.SqlTableLink.v1", id.ToString());

    public SqlTableSourceBinding? Load(int id)
    {
        var path = PathFor(id);
        return File.Exists(path)
            ? JsonSerializer.Deserialize<SqlTableSourceBinding>(Protector(id).Unprotect(File.ReadAllText(path)))
            : null;
    }

    public void Save(int id, SqlTableSourceBinding binding)
    {
        var path = PathFor(id);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Written beside the target and moved over it, so a reader never sees a half-written file.
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllText(temporary, Protector(id).Protect(JsonSerializer.Serialize(binding)));
            File.Move(temporary, path, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }

    public void Delete(int id)
    {
        var path = PathFor(id);
        if (File.Exists(path)) File.Delete(path);
    }
}
