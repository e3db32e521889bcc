using System.Collections.ObjectModel;
using System.Net;
using Refit;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

public partial class JobsViewModel : ObservableObject
{
    private readonly ISyviRaApi _api;
    private const int PageSize = 20;

    [ObservableProperty]
    private ObservableCollection<GenerationJobDto> _jobs = new();

    [ObservableProperty]
    private GenerationJobDto? _selectedJob;

    /// <summary>
    /// Filas seleccionadas en la grid (multi-selección). Se actualiza desde
    /// el code-behind con el SelectedItems de la grid; si está vacía se
    /// actúa sobre <see cref="SelectedJob"/> (comportamiento clásico).
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<GenerationJobDto> _selectedJobs = Array.Empty<GenerationJobDto>();

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private int _selectedStatusFilter = -1;

    [ObservableProperty]
    private int _totalCount;

    [ObservableProperty]
    private int _pageNumber = 1;

    public bool HasPreviousPage => PageNumber > 1;
    /// <summary>
    /// Page N shows items (N-1)*20+1 to N*20; for example, with 45 jobs page 2 ends at 40 &lt; 45,
    /// so a next page exists, while page 3 (60) does not.
    /// </summary>
    public bool HasNextPage => (PageNumber * PageSize) < TotalCount;
    /// <summary>
    /// The upper bound is clamped to TotalCount, so with 45 jobs page 3 reads "41–45 de 45".
    /// </summary>
    public string PaginationInfo => TotalCount != 0
        ? $"{((PageNumber - 1) * PageSize) + 1}–{Math.Min(PageNumber * PageSize, TotalCount)} de {TotalCount}"
        : "Sin resultados";

    [ObservableProperty]
    private JobSummary? _summary;

    public bool HasAttention => Summary is { NeedsAttention: > 0 };

    public Func<string, bool> ConfirmDelete { get; set; } = message =>
        MessageBox.Show(message, "Eliminar especificación", MessageBoxButton.YesNo, MessageBoxImage.Warning)
            == MessageBoxResult.Yes;

    public JobsViewModel(ISyviRaApi api)
    {
        _api = api;
    }

    [RelayCommand]
    private async Task LoadJobs()
    {
        try
        {
            IsLoading = true;
            ErrorMessage = null;

            // A negative filter means no status filter, and null is sent to the API.
            int? statusFilter = SelectedStatusFilter >= 0 ? SelectedStatusFilter : null;

            var response = await _api.GetJobsAsync(PageNumber, PageSize, statusFilter);

            if (response.Success && response.Data is not null)
            {
                Jobs = new ObservableCollection<GenerationJobDto>(response.Data.Items);
                TotalCount = response.Data.TotalCount;
                // These computed properties depend on PageNumber and TotalCount, so they are
                // raised by hand after both are set, and so are the page commands whose CanExecute
                // points at them.
                OnPropertyChanged(nameof(HasPreviousPage));
                OnPropertyChanged(nameof(HasNextPage));
                OnPropertyChanged(nameof(PaginationInfo));
                PreviousPageCommand.NotifyCanExecuteChanged();
                NextPageCommand.NotifyCanExecuteChanged();

                // El resumen es complementario: si falla, no rompe la lista.
                try
                {
                    var summaryResponse = await _api.GetJobsSummaryAsync();
                    if (summaryResponse.Success)
                        Summary = summaryResponse.Data;
                }
                catch { }
            }
            else
            {
                ErrorMessage = response.Message ?? "No se pudieron cargar los jobs";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error cargando los jobs: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ApplyFilter()
    {
        // Reset to the first page, because the current page number may exceed the page count of
        // the filtered result.
        PageNumber = 1;
        await LoadJobsCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private async Task RecoverStuck()
    {
        try
        {
            IsLoading = true;
            // 30 is passed to the API as the recovery argument for stuck jobs.
            var response = await _api.RecoverStuckJobsAsync(30);
            if (response.Success)
            {
                var recovered = response.Data;
                MessageBox.Show(
                    recovered > 0
                        ? $"{recovered} job(s) devueltos a Pendiente"
                        : "No hay jobs atascados",
                    "Recuperar atascados",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                await LoadJobsCommand.ExecuteAsync(null);
            }
            else
                ErrorMessage = response.Message ?? "No se pudieron recuperar los jobs atascados";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Reintentar solo tiene sentido sobre una instancia que el sistema
    /// ha marcado como fallada (está en estado "requiere atención").</summary>
    private bool CanRetrySelected() => SelectedJob?.NeedsAttention == true;

    [RelayCommand(CanExecute = nameof(CanRetrySelected))]
    private async Task RetrySelected()
    {
        if (SelectedJob is null) return;
        // Capture the label before the awaited call; the reload afterwards replaces Jobs and the
        // selection may change.
        var code = SelectedJob.InstanceLabel;
        try
        {
            IsLoading = true;
            var response = await _api.RetryModelInstanceAsync(SelectedJob.ModelInstanceId);
            if (response.Success)
            {
                MessageBox.Show(
                    $"{code} vuelve a la cola. El worker la recogerá en cuanto esté libre.",
                    "Reintentar generación",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                // Jump to page 1 after a retry, where the requeued item is expected to show up.
                PageNumber = 1;
                await LoadJobsCommand.ExecuteAsync(null);
            }
            else
                ErrorMessage = response.Message ?? "No se pudo reintentar la generación";
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Error al reintentar: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Una instancia solo se borra si está Fallida: una Pendiente
    /// está en cola o corriendo y una Generada es un resultado bueno, no se
    /// toca por error.</summary>
    private static bool CanDeleteInstanceOf(GenerationJobDto job) =>
        job.NeedsAttention;

    /// <summary>Filas sobre las que actúa el borrado masivo: la multi-selección
    /// de la grid si la hay; si no, el job activo (comportamiento clásico).</summary>
    private IReadOnlyList<GenerationJobDto> JobsToActOn =>
        SelectedJobs.Count > 0
            ? SelectedJobs
            : SelectedJob is not null ? new[] { SelectedJob } : Array.Empty<GenerationJobDto>();

    /// <summary>
    /// Enabled when at least one target row is Fallida; the rest are skipped and reported in the
    /// confirmation.
    /// </summary>
    private bool CanDeleteSelected() => JobsToActOn.Any(CanDeleteInstanceOf);

    [RelayCommand(CanExecute = nameof(CanDeleteSelected))]
    private async Task DeleteSelected()
    {
        // Un job solo actúa sobre SU instancia, así que hay que quedarse con
        // una fila por instancia: varios Jobs (p. ej. un regenerado) de una
        // misma instancia seleccionada a la vez no se pueden borrar dos veces.
        var deletable = JobsToActOn
            .Where(CanDeleteInstanceOf)
            .GroupBy(j => j.ModelInstanceId)
            .Select(g => g.First())
            .ToList();
        // CanExecute already requires at least one Fallida row, but this guards a call made while
        // the selection is stale, so no empty confirmation is shown.
        if (deletable.Count == 0) return;

        // Lo seleccionado que no está Fallido se queda fuera y se dice.
        var skipped = JobsToActOn
            .Where(j => !CanDeleteInstanceOf(j))
            .Select(j => j.ModelInstanceId)
            .Distinct()
            .Count();

        var message = deletable.Count == 1
            ? $"¿Eliminar la especificación {deletable[0].InstanceLabel}?"
            : $"¿Eliminar {deletable.Count} especificaciones?\n\n" +
              string.Join("\n", deletable.Select(j => $"• {j.InstanceLabel}"));
        message += "\n\nSe borran también todos sus jobs y documentos. Esta acción no se puede deshacer.";
        if (skipped == 1)
            message += "\n\nSe deja sin tocar 1 especificación de la selección: no está en Fallido.";
        else if (skipped > 1)
            message += $"\n\nSe dejan sin tocar {skipped} especificaciones de la selección: no están en Fallido.";

        // ConfirmDelete is a settable delegate, so the dialog can be replaced without touching the
        // deletion flow; a false result aborts before any call is made.
        if (!ConfirmDelete(message)) return;

        var errors = new List<string>();
        try
        {
            IsLoading = true;
            ErrorMessage = null;
            foreach (var job in deletable)
            {
                // Each instance is deleted independently: a 404 means it is already gone and
                // counts as done, and any other failure is collected so the remaining instances
                // are still attempted.
                try { await _api.DeleteModelInstanceAsync(job.ModelInstanceId); }
                catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound) { /* ya no estaba */ }
                catch (Exception ex) { errors.Add($"{job.InstanceLabel}: {ex.Message}"); }
            }
        }
        finally { IsLoading = false; }

        // Clear both selections before reloading, because the reloaded collection holds new
        // objects and the old rows would keep Delete/Retry enabled against deleted instances.
        SelectedJobs = Array.Empty<GenerationJobDto>();
        SelectedJob = null;
        await LoadJobsCommand.ExecuteAsync(null);
        // If the deletion emptied the last page, step back one page and reload; for example, with
        // 21 jobs on page 2, deleting the 21st leaves page 2 empty.
        if (Jobs.Count == 0 && PageNumber > 1)
        {
            PageNumber--;
            await LoadJobsCommand.ExecuteAsync(null);
        }

        // Set the error only after the reloads, because LoadJobs clears ErrorMessage when it
        // starts and would otherwise wipe the list of failed deletions.
        if (errors.Count > 0)
            ErrorMessage = "No se pudieron eliminar: " + string.Join(" · ", errors);
    }

    [RelayCommand(CanExecute = nameof(HasPreviousPage))]
    private async Task PreviousPage()
    {
        PageNumber--;
        await LoadJobsCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(HasNextPage))]
    private async Task NextPage()
    {
        PageNumber++;
        await LoadJobsCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Both commands read SelectedJob in CanExecute, so they must be re-evaluated on every change.
    /// </summary>
    partial void OnSelectedJobChanged(GenerationJobDto? value)
    {
        RetrySelectedCommand.NotifyCanExecuteChanged();
        DeleteSelectedCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedJobsChanged(IReadOnlyList<GenerationJobDto> value)
        => DeleteSelectedCommand.NotifyCanExecuteChanged();

    partial void OnSummaryChanged(JobSummary? value)
        => OnPropertyChanged(nameof(HasAttention));
}
