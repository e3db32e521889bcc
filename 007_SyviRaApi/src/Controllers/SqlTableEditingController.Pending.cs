// TEMPORARY, branch issue7 only: the real SqlTableEditingController (SQL Server tables) joins the build with
// issue 8. Until then GenerationRecordWriter compiles against this placeholder, which records nothing: a
// table marked for recording is reported as not written (GenerationRecordWriter logs it per table).
// Delete this file when issue 8's SqlTableEditingController is merged (the duplicate type tells you so).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using SyviRa.Core.Configuration;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Controllers;

internal sealed class SqlTableEditingController(AppDbContext context, IOptions<StorageOptions> storage, IDataProtectionProvider protection)
{
    internal Task<string[]> InsertServerRowAsync(int id, JsonObject row, CancellationToken ct) =>
        throw new NotSupportedException("SQL table recording joins the build with issue 8.");
}
