/*
 * Holds one group's identity plus a per-user access flag shown as a checkbox-style row.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyviRa.Admin.ViewModels;

public partial class GroupMembershipItem : ObservableObject
{
    public Guid GroupId { get; set; }
    public string GroupCode { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;

    /// <summary>
    /// Only this flag raises change notifications.
    /// </summary>
    [ObservableProperty]
    private bool hasAccess;
}
