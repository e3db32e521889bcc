/*
 * Collects the fields for a new workspace, checks them with data-annotation attributes, and sends
 * one create request to the API. A PropertyChanged handler revalidates whenever code, name or
 * description changes, which keeps HasErrors and the create command's enabled state in step with
 * the user's edits. CreateAsync normalizes the inputs and sends the request; on success it stores
 * the returned workspace and raises DialogResult as true. Any failure is shown through
 * ErrorMessage instead. Cancel raises DialogResult as false.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using Refit;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Code-behind-less ViewModel for the "New Workspace" dialog. Collects the
/// catalog identity (code + name + optional description) and — optionally —
/// the workspace folder and icon URL. Creates the workspace through
/// <see cref="ISyviRaApi"/>; the freshly created <see cref="WorkspaceDto"/> is exposed
/// through <see cref="CreatedWorkspace"/> and <see cref="DialogResult"/> flips to
/// <c>true</c> when the dialog should close OK.
/// </summary>
public partial class NewWorkspaceDialogViewModel : ObservableValidator
{
    private readonly ISyviRaApi _api;

    public NewWorkspaceDialogViewModel(ISyviRaApi api)
    {
        _api = api;
        // ObservableValidator doesn't auto-propagate to consuming observable
        // commands when another property changes (only entity-level validation
        // triggers). Wire it explicitly so CreateCommand disables the moment a
        // required field gets cleared the way the user expects.
        PropertyChanged += (_, e) =>
        {
            // Only these three properties trigger revalidation here; changing WorkspacePath or
            // IconUrl does not.
            if (e.PropertyName is nameof(WorkspaceCode)
                or nameof(WorkspaceName)
                or nameof(WorkspaceDescription))
            {
                ValidateAllProperties();
            }
        };
    }

    public WorkspaceDto? CreatedWorkspace { get; private set; }
    public bool DialogResult { get; private set; }

    /// <summary>
    /// The pattern needs at least one lowercase letter or digit, with hyphens allowed only in the
    /// middle: "a" and "sample-workspace" pass, while "-a", "a-" and "Ws1" fail.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    [Required(ErrorMessage = "Code is required")]
    [RegularExpression(@"^[a-z0-9](?:[a-z0-9\-]*[a-z0-9])?$",
        ErrorMessage = "Lowercase letters, digits and hyphens only (e.g. sample-workspace)")]
    private string _workspaceCode = string.Empty;

    /// <summary>
    /// The trimmed name is what gets sent, but the 3 to 200 character limit is checked on the raw
    /// text.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyCanExecuteChangedFor(nameof(CreateCommand))]
    [Required(ErrorMessage = "Name is required")]
    [StringLength(200, MinimumLength = 3)]
    private string _workspaceName = string.Empty;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [StringLength(1000)]
    private string? _workspaceDescription;

    [ObservableProperty]
    [StringLength(500)]
    private string? _workspacePath;

    [ObservableProperty]
    [StringLength(500)]
    private string? _iconUrl;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    [RelayCommand]
    private void BrowseWorkspace()
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Select the workspace folder for this workspace",
        };
        // ShowDialog returns a nullable bool, so only an explicit true counts as a pick;
        // cancelling leaves any earlier path unchanged.
        if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.FolderName))
        {
            WorkspacePath = dialog.FolderName;
        }
    }

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private async Task CreateAsync()
    {
        // Validation runs again right before sending; if it fails, the method returns without
        // touching IsBusy or ErrorMessage.
        ValidateAllProperties();
        if (HasErrors)
        {
            return;
        }

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            // Blank optional fields become null and the rest are trimmed: a description of "   "
            // is sent as null, and " Notes " is sent as "Notes".
            var request = new CreateWorkspaceRequest
            {
                Code = WorkspaceCode.Trim().ToLowerInvariant(),
                Name = WorkspaceName.Trim(),
                Description = string.IsNullOrWhiteSpace(WorkspaceDescription) ? null : WorkspaceDescription.Trim(),
                WorkspacePath = string.IsNullOrWhiteSpace(WorkspacePath) ? null : WorkspacePath.Trim(),
                IconUrl = string.IsNullOrWhiteSpace(IconUrl) ? null : IconUrl.Trim(),
            };
            var result = await _api.CreateWorkspaceAsync(request);
            // A response flagged as successful but carrying no Data still falls through to the
            // error branch.
            if (result.Success && result.Data is not null)
            {
                CreatedWorkspace = result.Data;
                DialogResult = true;
                // DialogResult is a plain property, so its change is raised by hand for the view
                // that closes on it.
                OnPropertyChanged(nameof(DialogResult));
            }
            else
            {
                ErrorMessage = result.Message ?? "Failed to create workspace";
            }
        }
        catch (ApiException ex)
        {
            // For a 409 with a body, this reads "API error (409): " followed by the body; without
            // a body, the exception message is used.
            ErrorMessage = $"API error ({(int)ex.StatusCode}): {ex.Content ?? ex.Message}";
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The blank checks matter because HasErrors stays false until validation has run, so a freshly
    /// opened dialog with empty fields still has create disabled.
    /// </summary>
    private bool CanCreate()
        => !IsBusy
           && !string.IsNullOrWhiteSpace(WorkspaceCode)
           && !string.IsNullOrWhiteSpace(WorkspaceName)
           && !HasErrors;

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnPropertyChanged(nameof(DialogResult));
    }
}
