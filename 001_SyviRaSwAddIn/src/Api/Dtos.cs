/*
 * Positional records hold the data for signing in, listing groups, reading project details and
 * creating projects; their properties are init-only and instances compare by value.
 */
using System;

namespace SyviRa.SwAddIn.Api
{
    public record LoginRequest(string Email, string Password);

    public record LoginResponse(
        string AccessToken,
        string RefreshToken,
        DateTime ExpiresAt,
        UserSummary User);

    public record UserSummary(string Id, string Email, string FullName);

    public record GroupListItemDto(Guid Id, string Code, string Name, string Description);

    /// <summary>
    /// Status and Version are plain integers, so no allowed range or meaning is checked here.
    /// </summary>
    public record ProjectDetailDto(
        Guid Id,
        string Code,
        string Name,
        string Description,
        int Status,
        int Version,
        string ModelsPath);

    public record CreateProjectRequestDto(
        Guid GroupId,
        string Code,
        string Name,
        string Description);
}
