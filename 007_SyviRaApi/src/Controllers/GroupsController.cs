/*
 * Serves HTTP endpoints for groups: listing, reading, creating, updating, deleting, icon upload,
 * membership and per-group project access. Single-group loads, code checks and membership changes
 * go through the group repository. Admin listings, permission checks, member lookups, cascading
 * deletes and project-access rows use the database context directly. Two private checks gate most
 * actions: access means the Admin role or a membership row, and management means the Admin role or
 * being the group's creator. The caller's identity always comes from the NameIdentifier claim, and
 * payloads are wrapped in ApiResponse with localized error text from the base class's Text helper.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.DTOs.Groups;
using SyviRa.Api.Localization;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Controllers;

/// <summary>
/// The class-level Authorize requires an authenticated caller for every action. Some actions also
/// require the Admin role.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Produces("application/json")]
[Authorize]
public class GroupsController : LocalizedControllerBase
{
    private readonly IGroupRepository _groupRepository;
    /// <summary>
    /// Used directly wherever a query spans several tables or needs custom ordering, alongside the
    /// repository, within the same request.
    /// </summary>
    private readonly AppDbContext _context;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly ILogger<GroupsController> _logger;

    public GroupsController(
        IGroupRepository groupRepository,
        AppDbContext context,
        UserManager<ApplicationUser> userManager,
        ILogger<GroupsController> logger)
    {
        _groupRepository = groupRepository;
        _context = context;
        _userManager = userManager;
        _logger = logger;
    }

    /// <summary>
    /// Returns groups the caller has access to. Admins see all groups.
    /// When <paramref name="recent"/> is true, returns the 10 most recently updated.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ApiResponse<List<GroupListItemDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<GroupListItemDto>>>> GetGroups([FromQuery] bool recent = false)
    {
        // An authenticated caller without a NameIdentifier claim gets a null id here and receives
        // 401.
        var userId = GetUserId();
        if (userId is null)
            return Unauthorized();

        List<Group> groups;
        // Admins bypass the repository and see every group: with recent, the 10 with the latest
        // UpdatedAt; otherwise all groups ordered by Name. Everyone else gets repository results
        // scoped to their user id, also capped at 10 when recent is set.
        if (User.IsInRole("Admin"))
        {
            groups = recent
                ? await _context.Groups
                    .OrderByDescending(g => g.UpdatedAt)
                    .Take(10)
                    .ToListAsync()
                : await _context.Groups.OrderBy(g => g.Name).ToListAsync();
        }
        else
        {
            groups = recent
                ? await _groupRepository.GetRecentAsync(userId, 10)
                : await _groupRepository.GetForUserAsync(userId);
        }

        // Maps to the list DTO, which leaves out the workspace path and both settings JSON fields.
        var result = groups.Select(ToListItem).ToList();
        return Ok(ApiResponse<List<GroupListItemDto>>.SuccessResult(result));
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ApiResponse<GroupDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<GroupDto>>> GetGroup(Guid id)
    {
        // Existence is checked before permission. A missing id gives 404 to any caller, while an
        // existing group the caller cannot access gives Forbid.
        var group = await _groupRepository.GetByIdAsync(id);
        if (group is null)
            return NotFound(ApiResponse<GroupDto>.ErrorResult(Text(ApiTexts.GroupNotFound)));

        if (!await UserCanAccessAsync(group.Id))
            return Forbid();

        return Ok(ApiResponse<GroupDto>.SuccessResult(ToDto(group)));
    }

    /// <summary>
    /// Creates a new group. Only Admins can create groups; the creator becomes a member.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<GroupDto>), 201)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ApiResponse<GroupDto>>> CreateGroup([FromBody] CreateGroupRequest request)
    {
        var userId = GetUserId();
        if (userId is null)
            return Unauthorized();

        // A taken code returns 409 with the code in the message before anything is written.
        var exists = await _groupRepository.CodeExistsAsync(request.Code);
        if (exists)
            return Conflict(ApiResponse<GroupDto>.ErrorResult(Text(ApiTexts.GroupCodeExists, request.Code)));

        // A null description is stored as an empty string. CreatedBy records the caller, which
        // later gives them management rights through UserCanManageAsync.
        var group = new Group
        {
            Id = Guid.NewGuid(),
            Code = request.Code,
            Name = request.Name,
            Description = request.Description ?? string.Empty,
            WorkspacePath = request.WorkspacePath,
            IconUrl = request.IconUrl,
            CreatedBy = userId
        };

        // The group is added before the membership so the membership refers to a stored group. The
        // creator's membership row is what lets them pass UserCanAccessAsync.
        await _groupRepository.AddAsync(group);
        await _groupRepository.AddMembershipAsync(group.Id, userId);

        _logger.LogInformation("Created group {Code} ({Id}) by {UserId}", group.Code, group.Id, userId);

        // Returns 201 with a Location header built from GetGroup and the new id.
        return CreatedAtAction(nameof(GetGroup), new { id = group.Id }, ApiResponse<GroupDto>.SuccessResult(ToDto(group)));
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(typeof(ApiResponse<GroupDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApiResponse<GroupDto>>> UpdateGroup(Guid id, [FromBody] UpdateGroupRequest request)
    {
        // Updating requires management rights (Admin or creator), which is stricter than the
        // membership that is enough for reading.
        var group = await _groupRepository.GetByIdAsync(id);
        if (group is null)
            return NotFound(ApiResponse<GroupDto>.ErrorResult(Text(ApiTexts.GroupNotFound)));

        if (!await UserCanManageAsync(group.Id))
            return Forbid();

        // These four fields are always overwritten. For example, a request with IconUrl null
        // clears the stored icon.
        group.Name = request.Name;
        group.Description = request.Description ?? string.Empty;
        group.WorkspacePath = request.WorkspacePath;
        group.IconUrl = request.IconUrl;

        // The settings JSON fields are replaced only when the request value is non-blank. Null,
        // empty or whitespace keeps the stored value, so this endpoint cannot clear them.
        if (!string.IsNullOrWhiteSpace(request.SecuritySettingsJson))
            group.SecuritySettingsJson = request.SecuritySettingsJson;
        if (!string.IsNullOrWhiteSpace(request.AutopilotSettingsJson))
            group.AutopilotSettingsJson = request.AutopilotSettingsJson;

        await _groupRepository.UpdateAsync(group);
        return Ok(ApiResponse<GroupDto>.SuccessResult(ToDto(group)));
    }

    /// <summary>Uploads a workspace icon image (PNG/JPEG/GIF, max 5MB) and returns the public URL.</summary>
    [HttpPost("{id:guid}/icon")]
    [RequestSizeLimit(5 * 1024 * 1024)]
    public async Task<ActionResult<ApiResponse<string>>> UploadIcon(
        Guid id,
        IFormFile file,
        [FromServices] IOptions<StorageOptions> storage)
    {
        // Checks run in order: existence (404), management rights (Forbid), size (400), then
        // content type (400).
        var group = await _groupRepository.GetByIdAsync(id);
        if (group is null)
            return NotFound(ApiResponse<string>.ErrorResult(Text(ApiTexts.WorkspaceNotFound)));

        if (!await UserCanManageAsync(id))
            return Forbid();

        // The 5 MB limit is 5 * 1024 * 1024 = 5,242,880 bytes. A 5,242,881-byte file or an empty
        // file both get the too-large message. The RequestSizeLimit attribute separately caps the
        // whole request body.
        if (file is null || file.Length == 0 || file.Length > 5 * 1024 * 1024)
            return BadRequest(ApiResponse<string>.ErrorResult(Text(ApiTexts.WorkspaceImageTooLarge)));

        // The extension comes only from the declared content type, compared case-insensitively.
        // The uploaded file's name is never used. Any other type maps to null and is rejected.
        var extension = file.ContentType.ToLowerInvariant() switch
        {
            "image/png" => ".png",
            "image/jpeg" => ".jpg",
            "image/gif" => ".gif",
            _ => null
        };
        if (extension is null)
            return BadRequest(ApiResponse<string>.ErrorResult(Text(ApiTexts.WorkspaceImageType)));

        // CreateDirectory creates the folder on first use and does nothing if it already exists.
        var folder = Path.Combine(storage.Value.GetUploadsPath(), "workspaces");
        Directory.CreateDirectory(folder);
        var fileName = $"{id}-{Guid.NewGuid():N}{extension}";
        // The stream is disposed, and so flushed, before the group row points at the new file.
        await using (var output = System.IO.File.Create(Path.Combine(folder, fileName)))
            await file.CopyToAsync(output);

        // The stored URL is a relative path whose last two segments mirror the folder the file was
        // written to.
        group.IconUrl = "/uploads/workspaces/" + fileName;
        await _groupRepository.UpdateAsync(group);

        return Ok(ApiResponse<string>.SuccessResult(group.IconUrl));
    }

    /// <summary>Only Admins can delete groups. Use <paramref name="force"/> to cascade-delete child projects.</summary>
    [HttpDelete("{id:guid}")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> DeleteGroup(Guid id, [FromQuery] bool force = false)
    {
        // Returns a bare 404 with no ApiResponse body, unlike the other not-found responses.
        var group = await _groupRepository.GetByIdAsync(id);
        if (group is null)
            return NotFound();

        var projectCount = await _context.Projects.CountAsync(p => p.GroupId == id);
        // Without force, any child project blocks deletion with 409, and the message carries the
        // group name and project count.
        if (projectCount > 0 && !force)
            return Conflict(ApiResponse<object>.ErrorResult(Text(ApiTexts.GroupHasProjects, group.Name, projectCount)));

        if (projectCount > 0)
        {
            // Deletion runs from the deepest dependents upward: documents and jobs of model
            // instances, then the instances, then projects, then the group. For example, 2
            // projects with 3 instances each yield 6 instance ids, whose documents and jobs are
            // removed before the 6 instances.
            var projectIds = await _context.Projects.Where(p => p.GroupId == id).Select(p => p.Id).ToListAsync();
            var instanceIds = await _context.ModelInstances.Where(m => projectIds.Contains(m.ProjectId)).Select(m => m.Id).ToListAsync();

            if (instanceIds.Count > 0)
            {
                var docs = await _context.GeneratedDocuments.Where(d => instanceIds.Contains(d.ModelInstanceId)).ToListAsync();
                _context.GeneratedDocuments.RemoveRange(docs);

                var jobs = await _context.GenerationJobs.Where(j => instanceIds.Contains(j.ModelInstanceId)).ToListAsync();
                _context.GenerationJobs.RemoveRange(jobs);

                var instances = await _context.ModelInstances.Where(m => instanceIds.Contains(m.Id)).ToListAsync();
                _context.ModelInstances.RemoveRange(instances);

                // Saved only when instances existed, so projects without instances skip straight
                // to project removal.
                await _context.SaveChangesAsync();
            }

            var projects = await _context.Projects.Where(p => p.GroupId == id).ToListAsync();
            _context.Projects.RemoveRange(projects);
            // Projects are saved before the repository deletes the group, so no project still
            // references it at that point.
            await _context.SaveChangesAsync();

            _logger.LogWarning("Force-deleted {Count} projects and dependencies from group {GroupId}", projects.Count, id);
        }

        await _groupRepository.DeleteAsync(group);
        return NoContent();
    }

    // ===== Group Members =====

    [HttpGet("{id:guid}/members")]
    [ProducesResponseType(typeof(ApiResponse<List<GroupMemberDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<GroupMemberDto>>>> GetMembers(Guid id)
    {
        // Any member or Admin may list members; changes to membership need management rights.
        if (!await UserCanAccessAsync(id))
            return Forbid();

        var memberships = await _context.GroupMemberships
            .Where(m => m.GroupId == id)
            .ToListAsync();

        var userIds = memberships.Select(m => m.UserId).ToList();
        // All users are loaded in one query into a dictionary keyed by Id, instead of one lookup
        // per membership.
        var users = await _userManager.Users
            .Where(u => userIds.Contains(u.Id))
            .ToDictionaryAsync(u => u.Id);

        var result = memberships.Select(m =>
        {
            // A membership whose user is not found still appears, with null UserName and Email.
            users.TryGetValue(m.UserId, out var user);
            return new GroupMemberDto
            {
                UserId = m.UserId,
                UserName = user?.UserName,
                Email = user?.Email,
                CreatedAt = m.CreatedAt
            };
        }).ToList();

        return Ok(ApiResponse<List<GroupMemberDto>>.SuccessResult(result));
    }

    [HttpPost("{id:guid}/members")]
    [ProducesResponseType(typeof(ApiResponse<GroupMemberDto>), 201)]
    public async Task<ActionResult<ApiResponse<GroupMemberDto>>> AddMember(Guid id, [FromBody] AddMemberRequest request)
    {
        if (!await UserCanManageAsync(id))
            return Forbid();

        // The target user must exist (404). An existing membership then gives 409, so the same
        // user cannot be added twice through this endpoint.
        var user = await _userManager.FindByIdAsync(request.UserId);
        if (user is null)
            return NotFound(ApiResponse<GroupMemberDto>.ErrorResult(Text(ApiTexts.UserNotFound)));

        var existing = await _groupRepository.GetMembershipAsync(id, request.UserId);
        if (existing is not null)
            return Conflict(ApiResponse<GroupMemberDto>.ErrorResult(Text(ApiTexts.UserAlreadyMember)));

        var membership = await _groupRepository.AddMembershipAsync(id, request.UserId);

        var dto = new GroupMemberDto
        {
            UserId = membership.UserId,
            UserName = user.UserName,
            Email = user.Email,
            CreatedAt = membership.CreatedAt
        };

        // The Location header points at the group's member list, not at a single member.
        return CreatedAtAction(nameof(GetMembers), new { id }, ApiResponse<GroupMemberDto>.SuccessResult(dto));
    }

    [HttpDelete("{id:guid}/members/{userId}")]
    [ProducesResponseType(204)]
    public async Task<IActionResult> RemoveMember(Guid id, string userId)
    {
        if (!await UserCanManageAsync(id))
            return Forbid();

        // The repository call's outcome is not inspected, and 204 is returned once it completes.
        await _groupRepository.RemoveMembershipAsync(id, userId);
        return NoContent();
    }

    private string? GetUserId() => User.FindFirstValue(ClaimTypes.NameIdentifier);

    /// <summary>
    /// Admins pass without a query. Otherwise a membership row for this group and the caller's id
    /// is required, and a missing claim denies access.
    /// </summary>
    private async Task<bool> UserCanAccessAsync(Guid groupId)
    {
        if (User.IsInRole("Admin")) return true;
        var userId = GetUserId();
        if (userId is null) return false;
        return await _context.GroupMemberships.AnyAsync(m => m.GroupId == groupId && m.UserId == userId);
    }

    /// <summary>
    /// Only the creator recorded in CreatedBy, or an Admin, may manage. A member who did not create
    /// the group can read it but not change it.
    /// </summary>
    private async Task<bool> UserCanManageAsync(Guid groupId)
    {
        if (User.IsInRole("Admin")) return true;
        var userId = GetUserId();
        if (userId is null) return false;
        return await _context.Groups.AnyAsync(g => g.Id == groupId && g.CreatedBy == userId);
    }

    // ===== Group Project Access =====

    [HttpGet("{id:guid}/project-access")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<List<GroupProjectAccessDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<GroupProjectAccessDto>>>> GetGroupProjectAccess(Guid id)
    {
        // Any exception is logged with the group id and returned as a 500 with a generic localized
        // message.
        try
        {
            var groupExists = await _context.Groups.AnyAsync(g => g.Id == id);
            if (!groupExists)
                return NotFound(ApiResponse<List<GroupProjectAccessDto>>.ErrorResult(Text(ApiTexts.GroupNotFound)));

            var accesses = await _context.GroupProjectAccesses
                .Where(a => a.GroupId == id)
                .Include(a => a.Project)
                .ToListAsync();

            // If the related project is not loaded, code and name become empty strings. The access
            // level enum is exposed as its integer value.
            var dtos = accesses.Select(a => new GroupProjectAccessDto
            {
                ProjectId = a.ProjectId,
                ProjectCode = a.Project?.Code ?? string.Empty,
                ProjectName = a.Project?.Name ?? string.Empty,
                AccessLevel = (int)a.AccessLevel
            }).ToList();

            return Ok(ApiResponse<List<GroupProjectAccessDto>>.SuccessResult(dtos));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting project access for group {GroupId}", id);
            return StatusCode(500, ApiResponse<List<GroupProjectAccessDto>>.ErrorResult(
                Text(ApiTexts.ErrorOccurred)));
        }
    }

    [HttpPut("{id:guid}/project-access")]
    [Authorize(Roles = "Admin")]
    [ProducesResponseType(typeof(ApiResponse<List<GroupProjectAccessDto>>), 200)]
    public async Task<ActionResult<ApiResponse<List<GroupProjectAccessDto>>>> SetGroupProjectAccess(
        Guid id,
        [FromBody] SetGroupProjectAccessRequest request)
    {
        try
        {
            var groupExists = await _context.Groups.AnyAsync(g => g.Id == id);
            if (!groupExists)
                return NotFound(ApiResponse<List<GroupProjectAccessDto>>.ErrorResult(Text(ApiTexts.GroupNotFound)));

            // Remove existing access rows
            var existing = await _context.GroupProjectAccesses
                .Where(a => a.GroupId == id)
                .ToListAsync();
            // The removal is only staged here and is committed together with the inserts by the
            // single SaveChangesAsync below. The request therefore replaces the whole set: omitted
            // projects lose access, and an empty Items list clears all access.
            _context.GroupProjectAccesses.RemoveRange(existing);

            // Insert new ones (validate project exists to avoid FK errors)
            foreach (var item in request.Items)
            {
                // Unknown project ids are skipped silently rather than failing the request. Each
                // item costs one existence query.
                var projectExists = await _context.Projects.AnyAsync(p => p.Id == item.ProjectId);
                if (!projectExists)
                    continue;

                // The integer level from the request is cast straight to ProjectAccessLevel.
                _context.GroupProjectAccesses.Add(new GroupProjectAccess
                {
                    GroupId = id,
                    ProjectId = item.ProjectId,
                    AccessLevel = (SyviRa.Core.Enums.ProjectAccessLevel)item.AccessLevel,
                    CreatedAt = DateTime.UtcNow
                });
            }

            // Deletions and inserts go out in one save, so on an exception the catch returns 500
            // and no change is committed.
            await _context.SaveChangesAsync();

            // Reload with project names
            var accesses = await _context.GroupProjectAccesses
                .Where(a => a.GroupId == id)
                .Include(a => a.Project)
                .ToListAsync();

            var dtos = accesses.Select(a => new GroupProjectAccessDto
            {
                ProjectId = a.ProjectId,
                ProjectCode = a.Project?.Code ?? string.Empty,
                ProjectName = a.Project?.Name ?? string.Empty,
                AccessLevel = (int)a.AccessLevel
            }).ToList();

            // Returns the rows as read back after saving, with project names joined, plus a
            // localized success message.
            return Ok(ApiResponse<List<GroupProjectAccessDto>>.SuccessResult(dtos, Text(ApiTexts.ProjectAccessUpdated)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error setting project access for group {GroupId}", id);
            return StatusCode(500, ApiResponse<List<GroupProjectAccessDto>>.ErrorResult(
                Text(ApiTexts.ErrorOccurred)));
        }
    }

    /// <summary>
    /// The full mapping, used for single-group responses, includes the workspace path and both
    /// settings JSON strings.
    /// </summary>
    private static GroupDto ToDto(Group g) => new()
    {
        Id = g.Id,
        Code = g.Code,
        Name = g.Name,
        Description = g.Description,
        IconUrl = g.IconUrl,
        WorkspacePath = g.WorkspacePath,
        SecuritySettingsJson = g.SecuritySettingsJson,
        AutopilotSettingsJson = g.AutopilotSettingsJson,
        CreatedBy = g.CreatedBy,
        CreatedAt = g.CreatedAt,
        UpdatedAt = g.UpdatedAt
    };

    /// <summary>
    /// The list mapping drops the workspace path, settings and CreatedBy to keep list responses
    /// small.
    /// </summary>
    private static GroupListItemDto ToListItem(Group g) => new()
    {
        Id = g.Id,
        Code = g.Code,
        Name = g.Name,
        Description = g.Description,
        IconUrl = g.IconUrl,
        CreatedAt = g.CreatedAt,
        UpdatedAt = g.UpdatedAt
    };
}
