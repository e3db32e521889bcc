/*
 * Handles password sign-in, token refresh and the Admin's edits of users, roles and group
 * memberships over ASP.NET Core Identity and AppDbContext. Login and Refresh both end in
 * IssueAsync, which builds a signed JWT from the user's id, name, email and roles and stores a new
 * refresh token. Refresh only marks the old token revoked and relies on IssueAsync's save to store
 * that. Admin endpoints check role names against DatabaseStartup.RoleNames, keep the
 * order-recording flag in user metadata through GenerationRecordWriter, and turn Identity errors
 * into translated lists.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using SyviRa.Api.Configuration;
using SyviRa.Api.DTOs.Auth;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Sign-in for every client (access token plus a one-use refresh token kept in RefreshTokens) and
/// the user administration of the Admin client. Replies use the ApiResponse envelope.
/// </summary>
[ApiController]
[Route("api/auth")]
[Produces("application/json")]
public class AuthController : LocalizedControllerBase
{
    private readonly UserManager<ApplicationUser> _users;
    private readonly AppDbContext _db;
    private readonly JwtSettings _jwt;
    private readonly ILogger<AuthController> _logger;

    public AuthController(
        UserManager<ApplicationUser> users,
        AppDbContext db,
        IOptions<JwtSettings> jwt,
        ILogger<AuthController> logger)
    {
        _users = users;
        _db = db;
        // The JWT settings are read once here; IssueAsync takes lifetimes, issuer, audience and
        // signing key from them.
        _jwt = jwt.Value;
        _logger = logger;
    }

    [HttpPost("login")]
    [AllowAnonymous]
    public async Task<ActionResult<ApiResponse<LoginResponse>>> Login([FromBody] LoginRequest request)
    {
        var user = await _users.FindByEmailAsync(request.Email);
        // An unknown email, an inactive account and a wrong password all get the same reply, and
        // the password is checked only for an active user found by email.
        if (user is null || !user.IsActive || !await _users.CheckPasswordAsync(user, request.Password))
        {
            // Logs the email as sent, whether or not such a user exists.
            _logger.LogWarning("Failed login for {Email}", request.Email);
            return Unauthorized(ApiResponse<LoginResponse>.ErrorResult(Text(ApiTexts.InvalidCredentials)));
        }

        return Ok(ApiResponse<LoginResponse>.SuccessResult(await IssueAsync(user), Text(ApiTexts.LoginSucceeded)));
    }

    /// <summary>
    /// Trades a refresh token for a new pair; the token sent is revoked, so each one works once.
    /// </summary>
    [HttpPost("refresh")]
    [AllowAnonymous]
    public async Task<ActionResult<ApiResponse<LoginResponse>>> Refresh([FromBody] RefreshTokenRequest request)
    {
        // The token must match as a whole string; an unknown token gets a different message from a
        // revoked or expired one.
        var stored = await _db.RefreshTokens.FirstOrDefaultAsync(t => t.Token == request.RefreshToken);
        if (stored is null)
            return Unauthorized(ApiResponse<LoginResponse>.ErrorResult(Text(ApiTexts.InvalidRefreshToken)));
        // A token expiring exactly now is refused because the check uses <=.
        if (stored.RevokedAt is not null || stored.ExpiresAt <= DateTime.UtcNow)
            return Unauthorized(ApiResponse<LoginResponse>.ErrorResult(Text(ApiTexts.RefreshTokenExpired)));

        var user = await _users.FindByIdAsync(stored.UserId);
        // A deactivated user cannot refresh even with a valid token, and the token is not revoked
        // in that case.
        if (user is null || !user.IsActive)
            return Unauthorized(ApiResponse<LoginResponse>.ErrorResult(Text(ApiTexts.UserInactive)));

        // The revocation is only tracked here; IssueAsync's SaveChangesAsync stores it together
        // with the new token in one save.
        stored.RevokedAt = DateTime.UtcNow;
        return Ok(ApiResponse<LoginResponse>.SuccessResult(await IssueAsync(user), Text(ApiTexts.TokenRefreshed)));
    }

    [HttpGet("me")]
    [Authorize]
    public async Task<ActionResult<ApiResponse<UserInfo>>> Me()
    {
        // The id comes from the NameIdentifier claim that IssueAsync puts in the token; a missing
        // claim becomes an empty id, which finds no user and gives 404.
        var user = await _users.FindByIdAsync(User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty);
        if (user is null)
            return NotFound(ApiResponse<UserInfo>.ErrorResult(Text(ApiTexts.UserNotFound)));
        return Ok(ApiResponse<UserInfo>.SuccessResult(ToInfo(user, await _users.GetRolesAsync(user))));
    }

    /// <summary>
    /// An administrator creates a user with one role.
    /// </summary>
    [HttpPost("register")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<UserDto>>> Register([FromBody] RegisterRequest request)
    {
        // The role is checked before the email, so an unknown role is reported even when the email
        // is also taken.
        if (!DatabaseStartup.RoleNames.Contains(request.Role))
            return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.InvalidRole, request.Role)));
        if (await _users.FindByEmailAsync(request.Email) is not null)
            return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.EmailInUse)));

        var user = new ApplicationUser
        {
            UserName = request.Email,
            Email = request.Email,
            EmailConfirmed = true,
            FullName = request.FullName,
            MetadataJson = GenerationRecordWriter.WithCreatesOrders(null!, request.CreatesOrders)
        };
        // CreateAsync runs Identity's validators, so a password that passes the six-character
        // attribute can still be refused here.
        var created = await _users.CreateAsync(user, request.Password);
        if (!created.Succeeded)
            return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.UserCreateFailed), Describe(created)));
        // The role is added only after the user row exists.
        await _users.AddToRoleAsync(user, request.Role);

        _logger.LogInformation("User {Email} created with role {Role}", user.Email, request.Role);
        return Ok(ApiResponse<UserDto>.SuccessResult(await ToDtoAsync(user), Text(ApiTexts.UserCreated)));
    }

    [HttpGet("users")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<List<UserDto>>>> GetUsers()
    {
        // Sorted by email; each user's roles are then read one after another, one query per user,
        // because the UserManager calls share one DbContext and must not overlap.
        var users = await _users.Users.OrderBy(u => u.Email).ToListAsync();
        var dtos = new List<UserDto>();
        foreach (var user in users)
            dtos.Add(await ToDtoAsync(user));
        return Ok(ApiResponse<List<UserDto>>.SuccessResult(dtos));
    }

    [HttpGet("users/{id}")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<UserDto>>> GetUser(string id)
    {
        var user = await _users.FindByIdAsync(id);
        if (user is null)
            return NotFound(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.UserNotFound)));
        return Ok(ApiResponse<UserDto>.SuccessResult(await ToDtoAsync(user)));
    }

    [HttpPut("users/{id}")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<UserDto>>> UpdateUser(string id, [FromBody] UpdateUserRequest request)
    {
        var user = await _users.FindByIdAsync(id);
        if (user is null)
            return NotFound(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.UserNotFound)));
        // Every listed role is checked before anything changes, so one unknown name leaves the
        // user untouched.
        var unknownRole = request.Roles?.FirstOrDefault(r => !DatabaseStartup.RoleNames.Contains(r));
        if (unknownRole is not null)
            return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.InvalidRole, unknownRole)));

        user.FullName = request.FullName;
        user.IsActive = request.IsActive;
        user.MetadataJson = GenerationRecordWriter.WithCreatesOrders(user.MetadataJson!, request.CreatesOrders);
        // Name, active flag and metadata are saved here, before the password and roles, so a later
        // password refusal returns an error while these changes are already stored.
        var updated = await _users.UpdateAsync(user);
        if (!updated.Succeeded)
            return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.UserUpdateFailed), Describe(updated)));

        // An empty string counts like null and keeps the current password.
        if (!string.IsNullOrEmpty(request.NewPassword))
        {
            // Checked before the old password is removed, so a refused password leaves it in place.
            foreach (var validator in _users.PasswordValidators)
            {
                var valid = await validator.ValidateAsync(_users, user, request.NewPassword);
                if (!valid.Succeeded)
                    return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.PasswordUpdateFailed), Describe(valid)));
            }
            // Removing and then adding sets the new password without needing the old one.
            await _users.RemovePasswordAsync(user);
            var changed = await _users.AddPasswordAsync(user, request.NewPassword);
            if (!changed.Succeeded)
                return BadRequest(ApiResponse<UserDto>.ErrorResult(Text(ApiTexts.PasswordUpdateFailed), Describe(changed)));
        }

        if (request.Roles is not null)
        {
            // Roles are replaced by difference. With current Admin and User and a request of User
            // and Editor, Admin is removed, Editor is added and User stays; an empty list removes
            // every role.
            var current = await _users.GetRolesAsync(user);
            await _users.RemoveFromRolesAsync(user, current.Except(request.Roles));
            // Distinct keeps a name repeated in the request from being added twice.
            await _users.AddToRolesAsync(user, request.Roles.Distinct().Except(current));
        }

        return Ok(ApiResponse<UserDto>.SuccessResult(await ToDtoAsync(user), Text(ApiTexts.UserUpdated)));
    }

    [HttpDelete("users/{id}")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<object>>> DeleteUser(string id)
    {
        // Compared with the caller's own id before any lookup, so an admin cannot delete the
        // account they are signed in with.
        if (id == User.FindFirstValue(ClaimTypes.NameIdentifier))
            return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.CannotDeleteOwnAccount)));
        var user = await _users.FindByIdAsync(id);
        if (user is null)
            return NotFound(ApiResponse<object>.ErrorResult(Text(ApiTexts.UserNotFound)));

        var deleted = await _users.DeleteAsync(user);
        if (!deleted.Succeeded)
            return BadRequest(ApiResponse<object>.ErrorResult(Text(ApiTexts.UserDeleteFailed), Describe(deleted)));
        return Ok(ApiResponse<object>.SuccessResult(null, Text(ApiTexts.UserDeleted)));
    }

    /// <summary>
    /// The user groups (api/usergroups) the user belongs to.
    /// </summary>
    [HttpGet("users/{id}/memberships")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<List<UserGroupMembershipDto>>>> GetMemberships(string id)
    {
        // The user must exist, even though memberships are read by user id alone.
        if (await _users.FindByIdAsync(id) is null)
            return NotFound(ApiResponse<List<UserGroupMembershipDto>>.ErrorResult(Text(ApiTexts.UserNotFound)));
        return Ok(ApiResponse<List<UserGroupMembershipDto>>.SuccessResult(await MembershipsAsync(id)));
    }

    /// <summary>
    /// Replaces the user's memberships with the groups listed; an empty list removes them all.
    /// </summary>
    [HttpPut("users/{id}/memberships")]
    [Authorize(Roles = Roles.Admin)]
    public async Task<ActionResult<ApiResponse<List<UserGroupMembershipDto>>>> SetMemberships(
        string id, [FromBody] SetUserMembershipsRequest request)
    {
        if (await _users.FindByIdAsync(id) is null)
            return NotFound(ApiResponse<List<UserGroupMembershipDto>>.ErrorResult(Text(ApiTexts.UserNotFound)));

        // Duplicate group ids in the request are collapsed first.
        var wanted = request.Memberships.Select(m => m.GroupId).Distinct().ToList();
        var known = await _db.UserGroups.Where(g => wanted.Contains(g.Id)).Select(g => g.Id).ToListAsync();
        // Any id with no matching group fails the whole request and lists those ids, before any
        // membership changes.
        var unknown = wanted.Except(known).ToList();
        if (unknown.Count > 0)
            return BadRequest(ApiResponse<List<UserGroupMembershipDto>>.ErrorResult(
                Text(ApiTexts.UnknownUserGroups, string.Join(", ", unknown))));

        // Existing memberships are compared with the wanted set. With current A and B and wanted B
        // and C, A is removed, C is added, and B keeps its original AddedAt.
        var current = await _db.UserGroupMembers.Where(m => m.UserId == id).ToListAsync();
        _db.UserGroupMembers.RemoveRange(current.Where(m => !wanted.Contains(m.UserGroupId)));
        foreach (var groupId in wanted.Where(g => current.All(m => m.UserGroupId != g)))
            _db.UserGroupMembers.Add(new UserGroupMember { UserGroupId = groupId, UserId = id, AddedAt = DateTime.UtcNow });
        // One save applies all removals and additions together.
        await _db.SaveChangesAsync();

        return Ok(ApiResponse<List<UserGroupMembershipDto>>.SuccessResult(
            await MembershipsAsync(id), Text(ApiTexts.MembershipsUpdated)));
    }

    /// <summary>
    /// Returns only group ids, in no set order.
    /// </summary>
    private Task<List<UserGroupMembershipDto>> MembershipsAsync(string userId) =>
        _db.UserGroupMembers
            .Where(m => m.UserId == userId)
            .Select(m => new UserGroupMembershipDto { GroupId = m.UserGroupId })
            .ToListAsync();

    /// <summary>
    /// A signed access token carrying the user's id and roles, and a new refresh token stored for it.
    /// </summary>
    private async Task<LoginResponse> IssueAsync(ApplicationUser user)
    {
        var roles = await _users.GetRolesAsync(user);
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Name, user.UserName ?? string.Empty),
            new(ClaimTypes.Email, user.Email ?? string.Empty)
        };
        // One role claim per role, so a user with no roles gets a token with no role claims.
        claims.AddRange(roles.Select(role => new Claim(ClaimTypes.Role, role)));

        // The ExpiresAt in the reply is this access token's expiry, not the refresh token's.
        var expiresAt = DateTime.UtcNow.AddMinutes(_jwt.AccessTokenExpirationMinutes);
        // Signed with HMAC-SHA256 over the UTF-8 bytes of SecretKey; issuer and audience come from
        // the same settings.
        var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Expires = expiresAt,
            Issuer = _jwt.Issuer,
            Audience = _jwt.Audience,
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_jwt.SecretKey)), SecurityAlgorithms.HmacSha256)
        });

        // 64 random bytes encode to an 88-character Base64 string, stored as is, which is the
        // string Refresh looks up.
        var refreshToken = new RefreshToken
        {
            Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)),
            UserId = user.Id,
            CreatedAt = DateTime.UtcNow,
            ExpiresAt = DateTime.UtcNow.AddDays(_jwt.RefreshTokenExpirationDays)
        };
        _db.RefreshTokens.Add(refreshToken);
        // This save also writes any change already tracked on the context, such as the revocation
        // set in Refresh.
        await _db.SaveChangesAsync();

        return new LoginResponse
        {
            AccessToken = accessToken,
            RefreshToken = refreshToken.Token,
            ExpiresAt = expiresAt,
            User = ToInfo(user, roles)
        };
    }

    private static UserInfo ToInfo(ApplicationUser user, IEnumerable<string> roles) => new()
    {
        Id = user.Id,
        Email = user.Email ?? string.Empty,
        FullName = user.FullName ?? string.Empty,
        Roles = roles.ToList()
    };

    /// <summary>
    /// Reads the roles again on each call, and CreatesOrders comes from the stored metadata through
    /// GenerationRecordWriter.
    /// </summary>
    private async Task<UserDto> ToDtoAsync(ApplicationUser user) => new()
    {
        Id = user.Id,
        Email = user.Email ?? string.Empty,
        FullName = user.FullName ?? string.Empty,
        IsActive = user.IsActive,
        Roles = (await _users.GetRolesAsync(user)).ToList(),
        CreatesOrders = GenerationRecordWriter.CreatesOrders(user.MetadataJson!)
    };

    /// <summary>
    /// Each Identity error description goes through Translate from the base controller before it
    /// reaches the client.
    /// </summary>
    private List<string> Describe(IdentityResult result) =>
        result.Errors.Select(e => Translate(e.Description)).ToList();
}
