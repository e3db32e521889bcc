namespace SyviRa.Api.DTOs.UserGroups;

/// <summary>
/// The portal page codes a user group's allowlist can hold (the codes the API names). A group
/// created without an allowlist gets them all.
/// </summary>
public static class PortalPages
{
    public static readonly IReadOnlyList<string> All = ["studio", "user-groups"];
}
