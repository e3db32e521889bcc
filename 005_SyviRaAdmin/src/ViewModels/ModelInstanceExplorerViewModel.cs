/*
 * View model for a paged list of model instances fetched through ISyviRaApi, with a status filter,
 * a text search and confirmed deletion. Search, ClearSearch and the page commands first change
 * PageNumber or the filters, then run LoadModelInstancesCommand, which replaces ModelInstances and
 * TotalCount and raises notifications for the computed paging properties. DeleteModelInstance
 * deletes items one at a time, removes the successful ones from the local list and adjusts
 * TotalCount without reloading. IsLoading and ErrorMessage are status shared by loading and
 * deleting.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

public partial class ModelInstanceExplorerViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;

    [ObservableProperty]
    private ObservableCollection<ModelInstanceListItemDto> modelInstances = [];

    [ObservableProperty]
    private ModelInstanceListItemDto? selectedModelInstance;

    /// <summary>
    /// Plain list with no change notification; DeleteModelInstance uses it when no items are passed
    /// in, and empties it after deleting.
    /// </summary>
    public List<ModelInstanceListItemDto> SelectedModelInstances { get; set; } = [];

    [ObservableProperty]
    private int selectedCount = 0;

    [ObservableProperty]
    private bool isLoading = false;

    [ObservableProperty]
    private string? errorMessage;

    [ObservableProperty]
    private int totalCount = 0;

    [ObservableProperty]
    private string searchText = string.Empty;

    /// <summary>
    /// A negative value means no filter: LoadModelInstances then sends a null status to the API.
    /// </summary>
    [ObservableProperty]
    private int selectedStatusFilter = -1;

    [ObservableProperty]
    private int pageNumber = 1;

    private const int PageSize = 20;

    public bool HasPreviousPage => PageNumber > 1;

    /// <summary>
    /// With PageSize 20 and TotalCount 45, page 2 gives 40 &lt; 45, so there is a next page; with
    /// TotalCount 40 there is none.
    /// </summary>
    public bool HasNextPage => PageNumber * PageSize < TotalCount;

    /// <summary>
    /// For page 3 and TotalCount 45 this shows "41–45 of 45"; Math.Min caps the upper bound on the
    /// last page.
    /// </summary>
    public string PaginationInfo => TotalCount == 0
        ? "No results"
        : $"{(PageNumber - 1) * PageSize + 1}–{Math.Min(PageNumber * PageSize, TotalCount)} of {TotalCount}";

    public ModelInstanceExplorerViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadModelInstances()
    {
        try
        {
            IsLoading = true;
            ErrorMessage = null;

            // Converts the -1 sentinel to null so the request carries no status filter.
            int? statusCode = SelectedStatusFilter < 0 ? null : SelectedStatusFilter;
            var response = await _api.GetModelInstancesAsync(PageNumber, PageSize, status: statusCode);

            if (response.Success && response.Data != null)
            {
                // The search text is applied only to the items of the page the server returned, so
                // TotalCount and paging still count the unfiltered results. A null Name counts as
                // no match.
                var items = string.IsNullOrWhiteSpace(SearchText)
                    ? response.Data.Items
                    : response.Data.Items
                        .Where(m =>
                            m.Code.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                            (m.Name?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                            m.CreatedBy.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                ModelInstances = new ObservableCollection<ModelInstanceListItemDto>(items);
                TotalCount = response.Data.TotalCount;
                // The computed properties have no notification of their own, so each one is raised
                // by hand once TotalCount has changed.
                OnPropertyChanged(nameof(HasPreviousPage));
                OnPropertyChanged(nameof(HasNextPage));
                OnPropertyChanged(nameof(PaginationInfo));
                // Makes the page buttons re-read HasPreviousPage and HasNextPage, which are their
                // CanExecute conditions.
                PreviousPageCommand.NotifyCanExecuteChanged();
                NextPageCommand.NotifyCanExecuteChanged();
            }
            else
            {
                ErrorMessage = response.Message ?? "Failed to load model instances";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error loading model instances: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task Search()
    {
        // A new search starts again at the first page.
        PageNumber = 1;
        await LoadModelInstancesCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task ClearSearch()
    {
        SearchText = string.Empty;
        SelectedStatusFilter = -1;
        PageNumber = 1;
        await LoadModelInstancesCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(HasPreviousPage))]
    private async Task PreviousPage()
    {
        PageNumber--;
        await LoadModelInstancesCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(HasNextPage))]
    private async Task NextPage()
    {
        PageNumber++;
        await LoadModelInstancesCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    public async Task DeleteModelInstance(IList<ModelInstanceListItemDto>? items = null)
    {
        // Chooses the items in this order: the items argument if it is not empty, then the
        // multi-selection, then the single selection.
        List<ModelInstanceListItemDto>? toDelete =
            items?.Count > 0 ? items.ToList() :
            SelectedModelInstances.Count > 0 ? SelectedModelInstances.ToList() :
            SelectedModelInstance != null ? [SelectedModelInstance] : null;

        if (toDelete == null || toDelete.Count == 0) return;

        var label = toDelete.Count == 1
            ? $"¿Eliminar el modelo '{toDelete[0].Code} — {toDelete[0].Name}'?"
            : $"¿Eliminar {toDelete.Count} modelos seleccionados?";

        // Shows a blocking confirmation; any answer other than Yes cancels before any API call.
        var result = MessageBox.Show($"{label}\n\nEsta acción no se puede deshacer.",
            "Confirmar eliminación", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes) return;

        try
        {
            IsLoading = true;
            ErrorMessage = null;
            var deletedIds = new List<Guid>();
            var errors = new List<string>();

            // A failed delete is recorded and the loop goes on, so some items can be deleted while
            // others are not.
            foreach (var instance in toDelete)
            {
                try
                {
                    await _api.DeleteModelInstanceAsync(instance.Id);
                    deletedIds.Add(instance.Id);
                }
                catch (Exception ex) { errors.Add($"{instance.Code}: {ex.Message}"); }
            }

            // Only the items that were actually deleted are removed from the shown list.
            foreach (var id in deletedIds)
            {
                var item = ModelInstances.FirstOrDefault(m => m.Id == id);
                if (item != null) ModelInstances.Remove(item);
            }
            // Adjusts the count locally instead of reloading, so the current page can end up
            // showing fewer than PageSize rows. Math.Max stops the count from going below zero.
            TotalCount = Math.Max(0, TotalCount - deletedIds.Count);
            SelectedModelInstance = null;
            SelectedModelInstances = [];
            SelectedCount = 0;
            OnPropertyChanged(nameof(HasPreviousPage));
            OnPropertyChanged(nameof(HasNextPage));
            OnPropertyChanged(nameof(PaginationInfo));
            // Sets the message only when some deletes failed, naming each failed item by its Code.
            if (errors.Count > 0) ErrorMessage = $"Errores al eliminar: {string.Join("; ", errors)}";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error al eliminar: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }
}
