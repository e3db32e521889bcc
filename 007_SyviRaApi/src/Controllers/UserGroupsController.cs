/*
 * Exposes an admin-only HTTP API for user groups: the groups themselves, their member lists, and
 * the set of projects each group can access. Single-group lookups, the code uniqueness check,
 * create, update, delete and single-member add or remove go through the repository. Counts, member
 * and project listings, and the two wholesale replace endpoints query and change the EF Core
 * context directly and commit with one SaveChangesAsync. User details come from the Identity
 * UserManager and are joined to membership rows in memory by user id. The replace endpoints end by
 * calling the matching list endpoint, so their response has the same shape as a plain GET.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.UserGroups;
using SyviRa.Api.Localization;
using SyviRa.Core.Constants;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using System.Security.Claims;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Admin-only CRUD for user groups. Every endpoint is gated to the Admin role.
/// </summary>
[ApiController]
[Route("api/usergroups")]
[Produces("application/json")]
[Authorize(Roles = Roles.Admin)]
public class UserGroupsController : LocalizedControllerBase
{
    /// <summary>
    /// Handles group lookups, the code uniqueness check, create, update, delete and the
    /// single-member add, lookup and remove operations.
    /// </summary>
    private readonly IUserGroupRepository _repo;
    /// <summary>
    /// Used directly for member counts, the existence checks on the sub-resource endpoints, and the
    /// set-replacement writes that must be committed together.
    /// </summary>
    private readonly AppDbContext _context;
    /// <summary>
    /// Resolves user ids to account details and filters requested ids down to users that exist.
    /// </summary>
    private readonly UserManager<ApplicationUser> _userManager;
    /// <summary>
    /// Written to only when a group is created.
    /// </summary>
    private readonly ILogger<UserGroupsController> _logger;

    public UserGroupsController(
        IUserGroupRepository repo,
        AppDbContext context,
        UserManager<ApplicationUser> userManager,
        ILogger<UserGroupsController> logger)
    {
        _repo = repo;
        _context = context;
        _userManager = userManager;
        _logger = logger;
    }

    /// <summary>Lists every user group with the current member count.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<List<UserGroupListItemDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<UserGroupListItemDto>>>> GetAll()
    {
        // The group order returned here is kept in the response, because the count lookup below is
        // a dictionary and does not reorder anything.
        var groups = await _repo.GetAllOrderedAsync();
        var ids = groups.Select(g => g.Id).ToList();
        // Counts every group's members in one grouped query rather than one query per group. For
        // example, groups G1 and G2 with member rows G1,G1,G2 give {G1: 2, G2: 1}.
        var counts = await _context.UserGroupMembers
            .Where(m => ids.Contains(m.UserGroupId))
            .GroupBy(m => m.UserGroupId)
            .Select(x => new { GroupId = x.Key, Count = x.Count() })
            .ToDictionaryAsync(x => x.GroupId, x => x.Count);

        // Groups with no members produce no row in the grouped query, so GetValueOrDefault
        // supplies 0 for them instead of throwing.
        var dtos = groups.Select(g => ToListItem(g, counts.GetValueOrDefault(g.Id))).ToList();

        return Ok(ApiResponse<List<UserGroupListItemDto>>.SuccessResult(dtos));
    }

    /// <summary>Returns a single user group by id.</summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ApiResponse<UserGroupDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<UserGroupDto>>> GetById(Guid id)
    {
        // A missing group returns 404 before any counting is done.
        var group = await _repo.GetByIdAsync(id);
        if (group == null)
        {
            return NotFound(ApiResponse<UserGroupDto>.ErrorResult(Text(ApiTexts.UserGroupNotFound)));
        }

        // The count is read live from the membership table, so it reflects the current state
        // rather than a stored field.
        var memberCount = await _context.UserGroupMembers.CountAsync(m => m.UserGroupId == id);

        return Ok(ApiResponse<UserGroupDto>.SuccessResult(ToDto(group, memberCount)));
    }

    /// <summary>Creates a new user group.</summary>
    [HttpPost]
    [ProducesResponseType(typeof(ApiResponse<UserGroupDto>), 201)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ApiResponse<UserGroupDto>>> Create(
        [FromBody] CreateUserGroupRequest request)
    {
        // Comes from the NameIdentifier claim and is stored as CreatedBy. If the claim is missing
        // the request stops with a bare 401 before anything is written.
        var userId = GetUserId();
        if (userId == null)
        {
            return Unauthorized();
        }

        // A duplicate code returns 409 with the rejected code in the message, and nothing is
        // written.
        if (await _repo.CodeExistsAsync(request.Code))
        {
            return Conflict(
                ApiResponse<UserGroupDto>.ErrorResult(Text(ApiTexts.UserGroupCodeExists, request.Code)));
        }

        // No allowlist submitted = new groups get full default access so an
        // admin never creates a group that silently locks everyone out.
        var group = new UserGroup
        {
            Id = Guid.NewGuid(),
            Code = request.Code,
            Name = request.Name,
            Description = request.Description ?? string.Empty,
            IconUrl = request.IconUrl,
            AllowedPages = request.AllowedPages?.Distinct().ToList()
                           ?? new List<string>(PortalPages.All),
            CreatedBy = userId,
        };

        // Once this call returns, the group id that CreatedAtAction and ToDto use is the one
        // generated above.
        await _repo.AddAsync(group);

        _logger.LogInformation(
            "Created user group {Code} ({Id}) by {UserId}", group.Code, group.Id, userId);

        // CreatedAtAction points back at GetById, so the new group's id is
        // sent as the route value and the Location header resolves to the
        // matching detail URL.
        return CreatedAtAction(
            nameof(GetById),
            new { id = group.Id },
            ApiResponse<UserGroupDto>.SuccessResult(ToDto(group, 0)));
    }

    /// <summary>Updates the name and description of an existing group.</summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(typeof(ApiResponse<UserGroupDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<UserGroupDto>>> Update(
        Guid id,
        [FromBody] UpdateUserGroupRequest request)
    {
        var group = await _repo.GetByIdAsync(id);
        if (group == null)
        {
            return NotFound(ApiResponse<UserGroupDto>.ErrorResult(Text(ApiTexts.UserGroupNotFound)));
        }

        // Name, Description and IconUrl are always overwritten, so a null IconUrl clears it and a
        // null Description becomes an empty string.
        group.Name = request.Name;
        group.Description = request.Description ?? string.Empty;
        group.IconUrl = request.IconUrl;

        // null = leave allowlist unchanged (e.g. a fetch-edit-save flow should
        // never silently revoke access it didn't intend to); empty list = revoke everything.
        if (request.AllowedPages != null)
        {
            // Duplicates are collapsed, so ["a","a","b"] is stored as ["a","b"].
            group.AllowedPages = request.AllowedPages.Distinct().ToList();
        }

        // The count is read after the save, and the returned DTO is built from the in-memory
        // entity that was just updated.
        await _repo.UpdateAsync(group);
        var memberCount = await _context.UserGroupMembers.CountAsync(m => m.UserGroupId == id);

        return Ok(ApiResponse<UserGroupDto>.SuccessResult(ToDto(group, memberCount)));
    }

    /// <summary>Deletes a user group.</summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Delete(Guid id)
    {
        // Returns a bare 404 with no ApiResponse body, unlike the other not-found paths.
        var group = await _repo.GetByIdAsync(id);
        if (group == null)
        {
            return NotFound();
        }

        await _repo.DeleteAsync(group);

        return NoContent();
    }

    /// <summary>Lists every user currently in the group.</summary>
    [HttpGet("{id:guid}/members")]
    [ProducesResponseType(typeof(ApiResponse<List<UserGroupMemberDto>>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<List<UserGroupMemberDto>>>> GetMembers(Guid id)
    {
        // Only existence is checked here, so the group row itself is never loaded.
        var exists = await _context.UserGroups.AnyAsync(g => g.Id == id);
        if (!exists)
        {
            return NotFound(ApiResponse<List<UserGroupMemberDto>>.ErrorResult(Text(ApiTexts.UserGroupNotFound)));
        }

        // Membership rows are loaded first, and their user ids drive the user lookup below.
        var members = await _context.UserGroupMembers
            .Where(m => m.UserGroupId == id)
            .ToListAsync();

        var userIds = members.Select(m => m.UserId).ToList();
        // Fetches all member users in one query and keys them by id for the in-memory join.
        var users = await _userManager.Users
            .Where(u => userIds.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id);

        var dtos = members.Select(m =>
        {
            // If a membership row points at a user that no longer resolves, the lookup fails and
            // UserName, Email and FullName stay null instead of the row being dropped.
            users.TryGetValue(m.UserId, out var user);
            return new UserGroupMemberDto
            {
                UserId = m.UserId,
                UserName = user?.UserName,
                Email = user?.Email,
                FullName = user?.FullName,
                AddedAt = m.AddedAt,
            };
        }).ToList();

        return Ok(ApiResponse<List<UserGroupMemberDto>>.SuccessResult(dtos));
    }

    /// <summary>Adds a single user to the group; re-adding an existing
    /// member returns 409.</summary>
    [HttpPost("{id:guid}/members")]
    [ProducesResponseType(typeof(ApiResponse<UserGroupMemberDto>), 201)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ApiResponse<UserGroupMemberDto>>> AddMember(
        Guid id,
        [FromBody] AddUserGroupMemberRequest request)
    {
        var exists = await _context.UserGroups.AnyAsync(g => g.Id == id);
        if (!exists)
        {
            return NotFound(ApiResponse<UserGroupMemberDto>.ErrorResult(Text(ApiTexts.UserGroupNotFound)));
        }

        // The group is checked before the user, so an unknown group wins when both are missing.
        var user = await _userManager.FindByIdAsync(request.UserId);
        if (user == null)
        {
            return NotFound(ApiResponse<UserGroupMemberDto>.ErrorResult(Text(ApiTexts.UserNotFound)));
        }

        // An existing membership for this pair returns 409, which keeps a user from being listed
        // twice in one group.
        var already = await _repo.GetMemberAsync(id, request.UserId);
        if (already != null)
        {
            return Conflict(ApiResponse<UserGroupMemberDto>.ErrorResult(Text(ApiTexts.UserAlreadyMember)));
        }

        // AddedAt in the response comes from the member the repository returned, not from a
        // timestamp taken here.
        var member = await _repo.AddMemberAsync(id, request.UserId);

        var dto = new UserGroupMemberDto
        {
            UserId = member.UserId,
            UserName = user.UserName,
            Email = user.Email,
            FullName = user.FullName,
            AddedAt = member.AddedAt,
        };

        // The Location header points at the group's member list, since there is no single-member
        // GET route.
        return CreatedAtAction(
            nameof(GetMembers),
            new { id },
            ApiResponse<UserGroupMemberDto>.SuccessResult(dto));
    }

    /// <summary>Removes a user from the group.</summary>
    [HttpDelete("{id:guid}/members/{userId}")]
    [ProducesResponseType(204)]
    public async Task<IActionResult> RemoveMember(Guid id, string userId)
    {
        // No existence check is made, so this returns 204 whatever the repository finds for the
        // pair.
        await _repo.RemoveMemberAsync(id, userId);
        return NoContent();
    }

    /// <summary>Replaces the group's member set wholesale with the supplied
    /// list. Memberships not in the request are removed; new entries are
    /// added; ids that don't resolve to a known user are silently dropped
    /// (not passed to the FK so we don't surface a 500 for stale ids).</summary>
    [HttpPut("{id:guid}/members")]
    [ProducesResponseType(typeof(ApiResponse<List<UserGroupMemberDto>>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<List<UserGroupMemberDto>>>> SetMembers(
        Guid id,
        [FromBody] SetUserGroupMembersRequest request)
    {
        var exists = await _context.UserGroups.AnyAsync(g => g.Id == id);
        if (!exists)
        {
            return NotFound(ApiResponse<List<UserGroupMemberDto>>.ErrorResult(Text(ApiTexts.UserGroupNotFound)));
        }

        // Duplicate ids in the request are collapsed before they are filtered against known users.
        var requestedIds = request.UserIds.Distinct().ToList();

        // Filter to ids that actually exist so the FK doesn't reject the
        // whole transaction over one stale id.
        var validUserIds = await _userManager.Users
            .Where(u => requestedIds.Contains(u.Id))
            .Select(u => u.Id)
            .ToListAsync();

        // These are the memberships that exist before the replace.
        var current = await _context.UserGroupMembers
            .Where(m => m.UserGroupId == id)
            .ToListAsync();

        // Removes every membership whose user is not in the filtered request. For example, with
        // current {A,B} and request {B,C,X}, where X is unknown, the valid set is {B,C}, so A is
        // removed.
        var toRemove = current
            .Where(m => !validUserIds.Contains(m.UserId))
            .ToList();
        _context.UserGroupMembers.RemoveRange(toRemove);

        // Continuing the example, B is already a member and is left untouched with its original
        // AddedAt.
        var currentIds = current.Select(m => m.UserId).ToHashSet();
        // Only C is added, because it is valid and not yet a member.
        foreach (var userId in validUserIds.Where(u => !currentIds.Contains(u)))
        {
            _context.UserGroupMembers.Add(new UserGroupMember
            {
                UserGroupId = id,
                UserId = userId,
                AddedAt = DateTime.UtcNow,
            });
        }

        // Removals and additions are committed together in this single save.
        await _context.SaveChangesAsync();

        // Reuses the listing endpoint, so the response shows the stored membership after the save,
        // including the user details.
        return await GetMembers(id);
    }

    /// <summary>Lists every project currently linked to the group.</summary>
    [HttpGet("{id:guid}/projects")]
    [ProducesResponseType(typeof(ApiResponse<List<UserGroupProjectDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<UserGroupProjectDto>>>> GetProjects(Guid id)
    {
        // This returns a 404 body with the UserGroupMissing text, whereas the member endpoints use
        // UserGroupNotFound.
        var exists = await _context.UserGroups.AnyAsync(g => g.Id == id);
        if (!exists)
        {
            return NotFound(ApiResponse<List<UserGroupProjectDto>>.ErrorResult(Text(ApiTexts.UserGroupMissing)));
        }

        // Loads each link with its project and the project's group, so the DTO can show the
        // project's code, name and group name without extra queries.
        var links = await _context.UserGroupProjectAccesses
            .Where(a => a.UserGroupId == id)
            .Include(a => a.Project)
            .ThenInclude(p => p.Group)
            .ToListAsync();

        // A link whose project did not load gets empty code and name strings, and its group name
        // stays null.
        var dtos = links.Select(a => new UserGroupProjectDto
        {
            ProjectId = a.ProjectId,
            ProjectCode = a.Project?.Code ?? string.Empty,
            ProjectName = a.Project?.Name ?? string.Empty,
            GroupName = a.Project?.Group?.Name,
            CreatedAt = a.CreatedAt,
        }).ToList();

        return Ok(ApiResponse<List<UserGroupProjectDto>>.SuccessResult(dtos));
    }

    /// <summary>Replaces the group's project set. Unknown project ids are
    /// silently dropped (not passed to the DB FK so a partial save doesn't
    /// surface as a hard 500).</summary>
    [HttpPut("{id:guid}/projects")]
    [ProducesResponseType(typeof(ApiResponse<List<UserGroupProjectDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<UserGroupProjectDto>>>> SetProjects(
        Guid id,
        [FromBody] SetUserGroupProjectsRequest request)
    {
        var exists = await _context.UserGroups.AnyAsync(g => g.Id == id);
        if (!exists)
        {
            return NotFound(ApiResponse<List<UserGroupProjectDto>>.ErrorResult(Text(ApiTexts.UserGroupMissing)));
        }

        // Keeps only ids that match a project row. The result cannot contain duplicates, because
        // each project row matches once.
        var validIds = await _context.Projects
            .Where(p => request.ProjectIds.Contains(p.Id))
            .Select(p => p.Id)
            .ToListAsync();

        // All current links are loaded so they can be removed in full below.
        var current = await _context.UserGroupProjectAccesses
            .Where(a => a.UserGroupId == id)
            .ToListAsync();

        // The whole set is removed and rebuilt rather than compared, so kept projects also get a
        // new CreatedAt.
        _context.UserGroupProjectAccesses.RemoveRange(current);

        // Each surviving project id gets a fresh link stamped with the current UTC time.
        foreach (var projectId in validIds)
        {
            _context.UserGroupProjectAccesses.Add(new UserGroupProjectAccess
            {
                UserGroupId = id,
                ProjectId = projectId,
                CreatedAt = DateTime.UtcNow,
            });
        }

        // The removal of the old links and the addition of the new ones are committed together in
        // this single save.
        await _context.SaveChangesAsync();

        // Returns the stored project list in the same shape as GetProjects.
        return await GetProjects(id);
    }

    /// <summary>
    /// Returns null when the NameIdentifier claim is absent, and Create turns that into a 401.
    /// </summary>
    private string? GetUserId() =>
        User.FindFirstValue(ClaimTypes.NameIdentifier);

    /// <summary>
    /// Member count is passed in by the caller: Create passes 0, while the other callers pass a
    /// count queried from the membership table. AllowedPages is included here.
    /// </summary>
    private static UserGroupDto ToDto(UserGroup g, int memberCount) =>
        new()
        {
            Id = g.Id,
            Code = g.Code,
            Name = g.Name,
            Description = g.Description,
            IconUrl = g.IconUrl,
            CreatedBy = g.CreatedBy,
            CreatedAt = g.CreatedAt,
            UpdatedAt = g.UpdatedAt,
            MemberCount = memberCount,
            AllowedPages = g.AllowedPages,
        };

    /// <summary>
    /// The list shape leaves out CreatedBy and AllowedPages, which only the single-group DTO
    /// carries.
    /// </summary>
    private static UserGroupListItemDto ToListItem(UserGroup g, int memberCount) =>
        new()
        {
            Id = g.Id,
            Code = g.Code,
            Name = g.Name,
            Description = g.Description,
            IconUrl = g.IconUrl,
            MemberCount = memberCount,
            CreatedAt = g.CreatedAt,
            UpdatedAt = g.UpdatedAt,
        };
}
