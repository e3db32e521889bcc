using CommunityToolkit.Mvvm.ComponentModel;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// One user offered in the group dialog; IsMember is the checkbox.
/// </summary>
public partial class GroupUserItem : ObservableObject
{
    public string UserId { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;

    [ObservableProperty]
    private bool isMember;
}
