/*
 * Data shapes for API replies: a success, data and message envelope, one page of items with its
 * counts, and a project list entry.
 */
using System;
using System.Collections.Generic;

namespace SyviRa.SwAddIn.Api
{
    public record ApiEnvelope<T>(bool Success, T? Data, string? Message);

    public record PagedResult<T>(List<T> Items, int TotalCount, int PageNumber, int PageSize);

    public record ProjectListItemDto(
        Guid Id,
        string Code,
        string Name,
        string? Description,
        int Status,
        int Version);
}
