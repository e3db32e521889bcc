/*
 * Stores each signed-in admin's named SQL connection profiles as one encrypted JSON list per user,
 * and serves listing, fetching, upserting and deleting them over HTTP. Each action resolves the
 * user id from claims, loads that user's whole list, and for changes rewrites the whole list.
 * Every load and write runs under one static lock, so read-modify-write sequences in this process
 * never interleave, even across users.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using SyviRa.Api.Localization;
using SyviRa.Core.Configuration;
using System.Data;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Text;
using System.Text.Json;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/sql-connection-profiles")]
[Authorize(Roles = "Admin")]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public sealed class SqlConnectionProfilesController(IOptions<StorageOptions> storage, IDataProtectionProvider protection) : LocalizedControllerBase
{
    /// <summary>
    /// Static so that it is shared by every controller instance. An instance field would lock
    /// nothing across requests.
    /// </summary>
    private static readonly object Gate = new();

    /// <summary>
    /// Tries the long-form name identifier claim first, then "sub". When both are missing, each
    /// action returns 401.
    /// </summary>
    private string? UserId => User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier") ?? User.FindFirstValue("sub");

    private string PathFor(string user)
    {
        // Hashing the id gives a fixed-length hex file name, so ids containing path characters
        // stay inside the folder. The same user always maps to the same file.
        var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user)));
        return Path.Combine(storage.Value.RootPath, "Data", "SqlConnections", key + ".protected");
    }
    /// <summary>
    /// The user id is part of the protector purpose, so data protected for one user fails to
    /// unprotect under another user's protector.
    /// </summary>
    private IDataProtector Protector(string user) => protection.CreateProtector("SyviRa.SqlConnections.v1", user);

    private List<SqlConnectionProfile> Load(string user)
    {
        var path = PathFor(user);
        // A missing file and a stored JSON null both give an empty list.
        return System.IO.File.Exists(path) ? JsonSerializer.Deserialize<List<SqlConnectionProfile>>(Protector(user).Unprotect(System.IO.File.ReadAllText(path))) ?? [] : [];
    }

    internal IReadOnlyList<SqlConnectionProfile> ReadStoredProfiles(string user)
    {
        lock (Gate) return Load(user);
    }

    private void Write(string user, List<SqlConnectionProfile> values)
    {
        var path = PathFor(user);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The temporary file sits in the same folder under a unique name. Move then replaces the
        // target in one step, so a failed write leaves the old file in place, and the finally
        // block removes any leftover temporary file.
        var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            System.IO.File.WriteAllText(temporary, Protector(user).Protect(JsonSerializer.Serialize(values)));
            System.IO.File.Move(temporary, path, true);
        }
        finally { if (System.IO.File.Exists(temporary)) System.IO.File.Delete(temporary); }
    }

    [HttpGet]
    public IActionResult List()
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        // Returns only the name, server, database and user of each profile. The full profile comes
        // from Get.
        lock (Gate) return Ok(Load(user).OrderBy(p => p.Name).Select(p => new { p.Name, p.Connection.Server, p.Connection.Database, p.Connection.User }).ToArray());
    }

    [HttpGet("profile")]
    public IActionResult Get([FromQuery] string name)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        SqlConnectionProfile? found; lock (Gate) found = Load(user).FirstOrDefault(p => p.Name == name);
        return found is null ? NotFound() : Ok(found);
    }
    [HttpPost]
    public IActionResult Save(SqlConnectionProfile profile)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        if (string.IsNullOrWhiteSpace(profile.Name) || string.IsNullOrWhiteSpace(profile.Connection.Server))
            return BadRequest(new { error = Text(ApiTexts.SqlProfileNameAndServerRequired) });
        profile.Name = profile.Name.Trim();
        lock (Gate)
        {
            var values = Load(user);
            // Matching is case-sensitive on the trimmed name, so "Prod" and "prod" are stored as
            // separate profiles. Get and Delete compare the query exactly as given.
            var index = values.FindIndex(p => p.Name == profile.Name);
            if (index >= 0) values[index] = profile; else values.Add(profile);
            Write(user, values);
        }
        return Ok(new { name = profile.Name });
    }
    [HttpDelete]
    public IActionResult Delete([FromQuery] string name)
    {
        var user = UserId;
        if (user is null) return Unauthorized();
        // Writes the file even when no name matched, which creates an empty list file for a user
        // who had none.
        lock (Gate) { var values = Load(user); values.RemoveAll(p => p.Name == name); Write(user, values); }
        return NoContent();
    }
}

public sealed class SqlTableEditRequest
{
    /// <summary>
    /// Both properties default to empty JSON arrays when the request omits them.
    /// </summary>
    public string OriginalJson { get; set; } = "[]";
    public string DataJson { get; set; } = "[]";
}
public sealed record SqlEditColumn(string Name, string Type, bool ReadOnly, bool PrimaryKey);
public sealed record SqlTableSourceBinding(SqlTableImportRequest Connection, List<SqlEditColumn> Columns);
public sealed record SqlRowEdit(System.Text.Json.Nodes.JsonObject Original, System.Text.Json.Nodes.JsonObject Updated, string[] ChangedColumns);
