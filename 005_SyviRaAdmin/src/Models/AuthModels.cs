namespace SyviRa.Admin.Models;

public sealed record LoginRequest(string Email, string Password);

public sealed class LoginResponse
{
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public UserInfo User { get; set; } = new();
}

/// <summary>
/// The signed-in user as the API describes it.
/// </summary>
public sealed class UserInfo
{
    public string Id { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string[] Roles { get; set; } = [];
}

public sealed class UserDto
{
    /// <summary>
    /// Identity user ids are strings.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public List<string> Roles { get; set; } = new();
    public bool CreatesOrders { get; set; }
}

public sealed class RegisterRequest
{
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public bool CreatesOrders { get; set; }
}

public sealed class UpdateUserRequest
{
    public string FullName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    /// <summary>
    /// Null keeps the current password.
    /// </summary>
    public string? NewPassword { get; set; }
    public List<string>? Roles { get; set; }
    public bool CreatesOrders { get; set; }
}

/// <summary>
/// The full set of groups the user belongs to after the save.
/// </summary>
public sealed class SetUserMembershipsRequest
{
    public List<MembershipItem> Memberships { get; set; } = new();
}

public sealed class MembershipItem
{
    public Guid GroupId { get; set; }
}

public sealed class UserGroupMembershipDto
{
    public Guid GroupId { get; set; }
}
