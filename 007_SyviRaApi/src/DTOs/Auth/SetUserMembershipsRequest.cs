namespace SyviRa.Api.DTOs.Auth;

/// <summary>
/// The list describes the full set of memberships, each group given by id.
/// </summary>
public class SetUserMembershipsRequest
{
    /// <summary>Active <see cref="SyviRa.Core.Entities.UserAccountGroup"/> ids after save.</summary>
    public List<UserMembershipItem> Memberships { get; set; } = new();
}

public class UserMembershipItem
{
    public Guid GroupId { get; set; }
}
