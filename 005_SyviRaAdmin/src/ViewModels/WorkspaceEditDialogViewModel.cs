/*
 * Holds the editable state of a workspace dialog, including a per-project access list, with
 * generated properties raising change notifications; Code is fixed once initialized.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyviRa.Admin.ViewModels;

public partial class WorkspaceProjectAccessItem : ObservableObject
{
    /// <summary>
    /// Plain auto-properties, so changes to these raise no notifications, unlike hasAccess and
    /// accessLevel.
    /// </summary>
    public Guid ProjectId { get; set; }
    public string ProjectCode { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;

    [ObservableProperty]
    private bool hasAccess;

    /// <summary>
    /// Defaults to 1 independently of hasAccess.
    /// </summary>
    [ObservableProperty]
    private int accessLevel = 1;
}

public partial class WorkspaceEditDialogViewModel : ObservableObject
{
    [ObservableProperty]
    private string name = string.Empty;

    [ObservableProperty]
    private string? description;

    [ObservableProperty]
    private string? workspacePath;

    [ObservableProperty]
    private string? iconUrl;

    public string Code { get; init; } = string.Empty;

    public ObservableCollection<WorkspaceProjectAccessItem> ProjectItems { get; } = new();

    /// <summary>
    /// Whitespace-only names such as "  " fail.
    /// </summary>
    public bool IsValid() => !string.IsNullOrWhiteSpace(Name);
}
