/*
 * Backs a dialog that lists workspaces from the API, opens the selected one, or deletes one.
 * LoadAsync fills Workspaces. OpenCommand fetches the full workspace by id and stores it in
 * OpenedWorkspace. OpenCommand and Cancel report the outcome through DialogResult. Each API call
 * sets IsLoading, clears ErrorMessage first, and puts any failure into ErrorMessage instead of
 * throwing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels
{
	public partial class OpenWorkspaceDialogViewModel : ObservableObject
	{
		private readonly ISyviRaApi _api;

		public ObservableCollection<WorkspaceListItemDto> Workspaces { get; } = new();

		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(OpenCommand))]
		private WorkspaceListItemDto? selectedWorkspace;

		[ObservableProperty]
		private bool isLoading;

		[ObservableProperty]
		private string? errorMessage;

		public WorkspaceDto? OpenedWorkspace { get; private set; }
		public bool DialogResult { get; private set; }

		public OpenWorkspaceDialogViewModel(ISyviRaApi api)
		{
			_api = api;
		}

		public async Task LoadAsync()
		{
			IsLoading = true;
			ErrorMessage = null;
			try
			{
				var response = await _api.GetWorkspacesAsync();
				if (!response.Success || response.Data == null)
				{
					ErrorMessage = response.Message ?? "Failed to load workspaces";
					return;
				}

				// The list is cleared only after a successful response, so a failed reload keeps
				// the previous entries.
				Workspaces.Clear();
				foreach (var ws in response.Data)
					Workspaces.Add(ws);
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}
			finally
			{
				IsLoading = false;
			}
		}

		[RelayCommand(CanExecute = nameof(CanOpen))]
		private async Task OpenAsync()
		{
			if (SelectedWorkspace == null) return;
			IsLoading = true;
			ErrorMessage = null;
			try
			{
				var response = await _api.GetWorkspaceByIdAsync(SelectedWorkspace.Id);
				if (response.Success && response.Data != null)
				{
					OpenedWorkspace = response.Data;
					DialogResult = true;
					// DialogResult is a plain property, so its change is raised by hand for bound
					// listeners to see.
					OnPropertyChanged(nameof(DialogResult));
				}
				else
				{
					ErrorMessage = response.Message ?? "Failed to open workspace";
				}
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// Open is allowed only with a selection and while no call is running.
		/// </summary>
		private bool CanOpen() => SelectedWorkspace != null && !IsLoading;

		[RelayCommand]
		private async Task DeleteAsync(WorkspaceListItemDto? workspace)
		{
			if (workspace == null) return;

			var result = MessageBox.Show(
				$"Delete workspace '{workspace.Name}'? This cannot be undone.\n\nThe API will reject the delete if the workspace still contains projects.",
				"Delete Workspace",
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning);

			if (result != MessageBoxResult.Yes) return;

			// The first attempt is never forced; a conflict reply leads to a second confirmation
			// inside TryDeleteAsync.
			await TryDeleteAsync(workspace, force: false);
		}

		/// <summary>
		/// On a 409 Conflict from a non-forced attempt, the user is asked to force-delete, and the
		/// method calls itself once with force true. The filter excludes forced calls, so a
		/// conflict on that call reaches the general ApiException handler.
		/// </summary>
		private async Task TryDeleteAsync(WorkspaceListItemDto workspace, bool force)
		{
			IsLoading = true;
			ErrorMessage = null;
			try
			{
				await _api.DeleteWorkspaceAsync(workspace.Id, force);
				Workspaces.Remove(workspace);
				// The id comparison clears a selection that points at the deleted workspace, which
				// also disables Open.
				if (SelectedWorkspace?.Id == workspace.Id)
					SelectedWorkspace = null;
			}
			catch (Refit.ApiException apiEx) when (apiEx.StatusCode == System.Net.HttpStatusCode.Conflict && !force)
			{
				// Workspace has projects — offer force delete
				IsLoading = false;
				// IsLoading is dropped before the modal prompt. The nested call sets it again, and
				// this call's finally clears it afterwards.
				var forceResult = MessageBox.Show(
					$"{apiEx.Content}\n\nForce-delete the workspace and all its projects?",
					"Delete Workspace — Force",
					MessageBoxButton.YesNo,
					MessageBoxImage.Warning);

				if (forceResult == MessageBoxResult.Yes)
					await TryDeleteAsync(workspace, force: true);
			}
			catch (Refit.ApiException apiEx)
			{
				ErrorMessage = $"API error ({(int)apiEx.StatusCode}): {apiEx.Content ?? apiEx.Message}";
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
			}
			finally
			{
				IsLoading = false;
			}
		}

		[RelayCommand]
		private void Cancel()
		{
			DialogResult = false;
			OnPropertyChanged(nameof(DialogResult));
		}
	}
}
