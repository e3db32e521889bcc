/*
 * Admin-only create, read, update and delete endpoints for lookup tables held in AppDbContext,
 * each reply wrapped in ApiResponse with a localized message. Create and Update can attach a SQL
 * source binding. The binding is checked by SqlTableEditingController.ValidateSourceAsync and kept
 * through SqlTableLinkStore, which needs both the optional storage options and the data protection
 * provider. Create writes the row and the link inside one database transaction. When a linked
 * table's content changes, Update first pushes the change through SqlTableEditingController.Save
 * and then stores the JSON it returns. Unexpected exceptions are logged and answered with a 500
 * carrying a generic message.
 */
using SyviRa.Api.DTOs.Common;
using Microsoft.AspNetCore.Http;

namespace SyviRa.Api.Controllers;

using Microsoft.AspNetCore.Mvc;
using SyviRa.Api.DTOs.LookupTables;
using SyviRa.Api.Services;
using SyviRa.Api.Localization;
using Microsoft.AspNetCore.Authorization;
using SyviRa.Infrastructure.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using SyviRa.Core.Configuration;
using Microsoft.EntityFrameworkCore.Storage;

/// <summary>
/// API controller for managing lookup tables.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize(Roles = "Admin")]
[Produces("application/json")]
[RequestSizeLimit(64L * 1024 * 1024)]
public class LookupTablesController : LocalizedControllerBase
{
    private readonly AppDbContext _context;
    private readonly ILogger<LookupTablesController> _logger;
    // Optional; when present a tie's SQL link is stored protected server-side.
    private readonly IOptions<StorageOptions>? _storage;
    /// <summary>
    /// Together with _storage, this must be present to build a SqlTableLinkStore; if either is
    /// null, Create rejects SQL-backed tables and Update skips all link handling.
    /// </summary>
    private readonly IDataProtectionProvider? _protection;

    /// <summary>
    /// The last two parameters default to null, so the controller can be constructed without any
    /// link storage.
    /// </summary>
    public LookupTablesController(AppDbContext context, ILogger<LookupTablesController> logger,
        IOptions<StorageOptions>? storage = null, IDataProtectionProvider? protection = null)
    {
        _context = context;
        _logger = logger;
        _storage = storage;
        _protection = protection;
    }

    /// <summary>
    /// Retrieves all lookup tables.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<List<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>>> GetAll()
    {
        try
        {
            // The projection runs inside the query, so only the DTO columns are read, sorted by
            // Name.
            var tables = await _context.LookupTables
                .OrderBy(t => t.Name)
                .Select(t => new SyviRa.Api.DTOs.LookupTables.LookupTableDto
                {
                    Id = t.Id,
                    Name = t.Name,
                    Description = t.Description,
                    DataJson = t.DataJson,
                    CreatedAt = t.CreatedAt,
                    UpdatedAt = t.UpdatedAt
                })
                .ToListAsync();

            return Ok(ApiResponse<List<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>.SuccessResult(tables));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting lookup tables");
            // The client gets only the generic localized text; the exception details go to the log
            // alone.
            return StatusCode(500, ApiResponse<List<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Retrieves a lookup table by its ID.
    /// </summary>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>> GetById(int id)
    {
        try
        {
            // FindAsync looks up the primary key and yields null when no row matches, which
            // becomes a 404.
            var table = await _context.LookupTables.FindAsync(id);

            if (table == null)
            {
                return NotFound(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.LookupTableNotFound)));
            }

            var dto = new SyviRa.Api.DTOs.LookupTables.LookupTableDto
            {
                Id = table.Id,
                Name = table.Name,
                Description = table.Description,
                DataJson = table.DataJson,
                CreatedAt = table.CreatedAt,
                UpdatedAt = table.UpdatedAt
            };

            return Ok(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.SuccessResult(dto));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting lookup table {Id}", id);
            return StatusCode(500, ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Creates a new lookup table.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>> Create(
        [FromBody] CreateLookupTableRequest request)
    {
        // This stays 0 until a link is about to be written; the catch block treats a value above 0
        // as a sign that a protected entry may exist and must be removed.
        int createdId = 0;
        try
        {
            // A backed tie's SQL link goes in the protected server-side store, in the
            // same transaction as the row, so a failure there leaves no half-linked tie.
            SqlTableSourceBinding? source = null;
            if (request.SqlSource is not null)
            {
                try
                {
                    // The binding is checked against the submitted DataJson. A SqlException is
                    // mapped by its error number to a message. The three listed exception types
                    // return their own message, translated. Any other exception type reaches the
                    // outer catch and becomes a 500.
                    source = await SqlTableEditingController.ValidateSourceAsync(
                        request.SqlSource, request.DataJson, HttpContext?.RequestAborted ?? default);
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    return BadRequest(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(
                        SqlTableImportController.SqlFailureMessage(ex.Number, false, Language)));
                }
                catch (Exception ex) when (ex is InvalidOperationException
                    or System.Text.Json.JsonException or ArgumentException)
                {
                    return BadRequest(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Translate(ex.Message)));
                }
            }
            // This throw happens inside the outer try, so the caller sees a logged 500, not a 400.
            if (source is not null && (_storage is null || _protection is null))
            {
                throw new InvalidOperationException(ApiTexts.SqlStoreUnavailable.Original());
            }

            // A transaction is opened only when a link has to be saved; a plain table relies on
            // SaveChangesAsync alone.
            IDbContextTransaction? transaction = source is not null ? await _context.Database.BeginTransactionAsync() : null;
            try
            {
            // A duplicate name returns 400 before anything is written; the finally block then
            // disposes the uncommitted transaction.
            if (await _context.LookupTables.AnyAsync(t => t.Name == request.Name))
            {
                return BadRequest(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.LookupTableNameExists)));
            }

            var table = new SyviRa.Core.Entities.LookupTable
            {
                Name = request.Name,
                Description = request.Description,
                DataJson = request.DataJson
            };

            _context.LookupTables.Add(table);
            // Saving assigns table.Id, and the link store is keyed by that Id.
            await _context.SaveChangesAsync();

            if (source is not null)
            {
                // createdId is set before Save, so a failure in Save or in CommitAsync lets the
                // catch delete the entry. The transaction is disposed without a commit, which
                // rolls back the inserted row.
                createdId = table.Id;
                new SqlTableLinkStore(_storage!, _protection!).Save(table.Id, source);
                await transaction!.CommitAsync();
            }

            var dto = new SyviRa.Api.DTOs.LookupTables.LookupTableDto
            {
                Id = table.Id,
                Name = table.Name,
                Description = table.Description,
                DataJson = table.DataJson,
                CreatedAt = table.CreatedAt,
                UpdatedAt = table.UpdatedAt
            };

            _logger.LogInformation("Lookup table {Name} created with ID {Id}", table.Name, table.Id);
            // The 201 reply carries a location that points at GetById for the new id.
            return CreatedAtAction(nameof(GetById), new { id = table.Id },
                ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.SuccessResult(dto, Text(ApiTexts.LookupTableCreated)));
            }
            finally
            {
                // Disposing a transaction that was never committed rolls it back, so every early
                // return or exception after BeginTransactionAsync undoes the insert.
                if (transaction is not null)
                {
                    await transaction.DisposeAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // On a failure drop any freshly-written protected entry so it can't orphan.
            if (createdId > 0 && _storage is not null && _protection is not null)
            {
                new SqlTableLinkStore(_storage, _protection).Delete(createdId);
            }
            _logger.LogError(ex, "Error creating lookup table");
            return StatusCode(500, ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Updates an existing lookup table.
    /// </summary>
    [HttpPut("{id}")]
    [ProducesResponseType(typeof(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>>> Update(
        int id, [FromBody] UpdateLookupTableRequest request)
    {
        try
        {
            // The entity comes back tracked, so the property assignments below are written by the
            // later SaveChangesAsync.
            var table = await _context.LookupTables.FindAsync(id);

            if (table == null)
            {
                return NotFound(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.LookupTableNotFound)));
            }

            // The row's own id is excluded, so keeping the same name is allowed; only another
            // table holding the name counts as a clash.
            if (await _context.LookupTables.AnyAsync(t => t.Name == request.Name && t.Id != id))
            {
                return BadRequest(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.LookupTableNameExists)));
            }

            // The edit client always sends the full current DataJson, so a backed tie
            // keeps its stored link; a tie without its own binding is unchanged.
            SqlTableSourceBinding? binding = request.SqlSource is not null
                ? await SqlTableEditingController.ValidateSourceAsync(
                    request.SqlSource, request.DataJson, HttpContext?.RequestAborted ?? default)
                : null;
            // With either dependency missing, this block is skipped and the request's DataJson is
            // stored as sent. An exception from ValidateSourceAsync above is not mapped here; it
            // goes to the outer catch as a 500.
            if (_storage is not null && _protection is not null)
            {
                var links = new SqlTableLinkStore(_storage, _protection);
                if (binding is not null)
                {
                    // A binding sent with the request is stored under this id, and the DataJson is
                    // then saved directly.
                    links.Save(id, binding);
                }
                else if (links.Load(id) is not null && table.DataJson != request.DataJson)
                {
                    // A content change to a backed tie is saved through its SQL source first.
                    var editing = new SqlTableEditingController(_context, _storage, _protection)
                    {
                        ControllerContext = ControllerContext
                    };
                    // The nested controller gets this request's ControllerContext, so it runs with
                    // the same user and request. It receives the stored JSON as OriginalJson and
                    // the new JSON as DataJson. If the DataJson is unchanged, this branch is never
                    // reached and no SQL round trip happens.
                    var syncResult = await editing.Save(id,
                        new SqlTableEditRequest { OriginalJson = table.DataJson, DataJson = request.DataJson },
                        HttpContext?.RequestAborted ?? default);
                    // Only an OkObjectResult whose value is a successful
                    // ApiResponse<LookupTableDto> counts as synced. Any other ObjectResult is
                    // passed back to the client unchanged, and a result with no body becomes a 400
                    // with the SqlChangesNotSaved text.
                    if (syncResult is not OkObjectResult { Value: ApiResponse<LookupTableDto> { Success: true } synced })
                    {
                        return syncResult as ObjectResult ?? BadRequest(
                            ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.SqlChangesNotSaved)));
                    }
                    // The JSON returned by the SQL save replaces the request's copy, so the stored
                    // row matches what the source accepted.
                    request.DataJson = synced.Data!.DataJson;
                }
            }

            table.Name = request.Name;
            table.Description = request.Description;
            table.DataJson = request.DataJson;

            // This single save writes the name, description and content together; an earlier
            // return leaves the row untouched.
            await _context.SaveChangesAsync();

            var dto = new SyviRa.Api.DTOs.LookupTables.LookupTableDto
            {
                Id = table.Id,
                Name = table.Name,
                Description = table.Description,
                DataJson = table.DataJson,
                CreatedAt = table.CreatedAt,
                UpdatedAt = table.UpdatedAt
            };

            _logger.LogInformation("Lookup table {Id} updated", id);
            return Ok(ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.SuccessResult(dto, Text(ApiTexts.LookupTableUpdated)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating lookup table {Id}", id);
            return StatusCode(500, ApiResponse<SyviRa.Api.DTOs.LookupTables.LookupTableDto>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// Deletes a lookup table.
    /// </summary>
    [HttpDelete("{id}")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<object>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<object>>> Delete(int id)
    {
        try
        {
            var table = await _context.LookupTables.FindAsync(id);

            if (table == null)
            {
                // A missing id is answered with 404 before anything is removed.
                return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.LookupTableNotFound)));
            }

            // Only the lookup table row is removed here.
            _context.LookupTables.Remove(table);
            await _context.SaveChangesAsync();

            _logger.LogInformation("Lookup table {Id} deleted", id);
            // There is no payload on success; Data is null and only the localized message is sent.
            return Ok(ApiResponse<object>.SuccessResult(null, Text(ApiTexts.LookupTableDeleted)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting lookup table {Id}", id);
            return StatusCode(500, ApiResponse<object>.ErrorResult(Text(ApiTexts.ErrorOccurred)));
        }
    }
}
