/*
 * Drives a modal picker that browses a Fusion catalog through ISyviRaApi and passes a resolved
 * drawing set to a callback. Navigation commands push or pop a folder stack and call BrowseAsync,
 * which builds a Projects or Folder request. RunAsync sends each request, polls every 750 ms while
 * the server reports Pending or Running, then fills the row list or, for a Resolve, validates the
 * result, invokes the callback and closes. A revision counter shared by RunAsync, CancelPending
 * and Dispose lets a superseded run drop its results, errors and busy reset. The catalog session
 * id returned by the server is sent with later requests until Restart clears it.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Services;
using SyviRa.Core.Cad;
using SyviRa.Core.Support;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// Owns one Fusion catalog session so query results and selections belong to the correct modal.
/// </summary>
public sealed class FusionCatalogPickerViewModel : ObservableObject, IDisposable
{
    private readonly ISyviRaApi _api;
    private readonly Guid _projectId;
    /// <summary>
    /// Receives the resolved document set once a Resolve run completes and passes validation.
    /// </summary>
    private readonly Action<FusionDocumentSet> _selected;
    /// <summary>
    /// Stack of opened folders: the last item is the folder being browsed, and an empty stack means
    /// the project list.
    /// </summary>
    private readonly List<(string Id, string Name)> _folders = [];
    private readonly ObservableCollection<FusionCatalogEntryRow> _entries = [];
    /// <summary>
    /// Drives the 750 ms polling delays of the current run and stops them when cancelled or after
    /// 130 seconds.
    /// </summary>
    private CancellationTokenSource? _cancellation;
    /// <summary>
    /// _requestId holds the server request that still needs cancelling if the run is abandoned;
    /// _sessionId is sent with every request so the server can keep one catalog session.
    /// </summary>
    private Guid? _requestId, _sessionId;
    /// <summary>Monotonic owner token that invalidates background work on cancel.</summary>
    private int _revision;
    /// <summary>Next paged-query offset returned by Fusion servers.</summary>
    private int? _nextOffset;
    private bool _isOpen = true;
    private bool _isBusy;
    private string _source = string.Empty, _search = string.Empty;
    private string? _error;
    private int _targetIndex;

    /// <summary>Creates an isolated modal state for browsing Fusion from SyviRa.</summary>
    public FusionCatalogPickerViewModel(ISyviRaApi api, Guid projectId, Action<FusionDocumentSet> selected)
    {
        _api = api;
        _projectId = projectId; _selected = selected;
        OpenEntryCommand = new AsyncRelayCommand<FusionCatalogEntryRow>(
            async row =>
            {
                if (row is null || row.IsDrawing) return;
                // Pushes the entry's root folder id when present, otherwise its own id, so opening
                // a project browses its root folder.
                _folders.Add((row.Entry.RootFolderId ?? row.Entry.Id, row.Entry.Name));
                await BrowseAsync();
            }, row => !IsBusy && row is not null && !row.IsDrawing);
        // Back pops the current folder; the can-execute check on Count keeps RemoveAt from running
        // on an empty stack.
        BackCommand = new AsyncRelayCommand(
            async () => { _folders.RemoveAt(_folders.Count - 1); await BrowseAsync(); },
            () => !IsBusy && _folders.Count > 0);
        RefreshCommand = new AsyncRelayCommand(
            () => BrowseAsync(), () => !IsBusy);
        RestartCommand = new AsyncRelayCommand(
            async () =>
            {
                // The next request goes out without a session id, and the view returns to the
                // project list.
                _sessionId = null; _folders.Clear(); Source = string.Empty;
                await BrowseAsync();
            }, () => !IsBusy);
        // Requests the next page at _nextOffset and appends it, leaving the loaded rows in place.
        MoreCommand = new AsyncRelayCommand(
            () => BrowseAsync(append: true), () => !IsBusy && _nextOffset.HasValue);
        // Resolve sends the ids of every selected row in _entries, including rows hidden by the
        // search filter. TargetIndex 1 maps to Assembly and any other value to Part, so three
        // selected rows with index 0 go out as Part.
        ConfirmCommand = new AsyncRelayCommand(
            () => RunAsync(new() { Operation = "Resolve", CatalogSessionId = _sessionId,
                DrawingIds = _entries.Where(row => row.IsSelected).Select(row => row.Entry.Id).ToList(),
                Target = TargetIndex == 1 ? "Assembly" : "Part" }),
            () => !IsBusy && _sessionId.HasValue && SelectedCount is >= 1 and <= 20);
        // Cancel disposes the modal, which stops pending work and closes it.
        CancelCommand = new RelayCommand(Dispose);
    }

    /// <summary>True while this modal may accept and react to Fusion data.</summary>
    public bool IsOpen { get => _isOpen; private set => SetProperty(ref _isOpen, value); }
    /// <summary>True while browsing, resolving, or cancelling.</summary>
    public bool IsBusy { get => _isBusy; private set { SetProperty(ref _isBusy, value); OnPropertyChanged(nameof(HasNoEntries)); NotifyCommands(); } }
    /// <summary>Observable Fusion/Hub description, or an empty string.</summary>
    public string Source { get => _source; private set => SetProperty(ref _source, value); }
    /// <summary>Text message displayed to the user.</summary>
    public string? Error { get => _error; private set => SetProperty(ref _error, value); }
    /// <summary>Search text filtering the visible Fusion rows.</summary>
    public string Search { get => _search; set { if (SetProperty(ref _search, value)) OnPropertyChanged(nameof(Entries)); } }
    /// <summary>Index selected by the user.</summary>
    public int TargetIndex { get => _targetIndex; set => SetProperty(ref _targetIndex, value); }
    /// <summary>Part or assembly options for the resolved selection.</summary>
    public IReadOnlyList<string> Targets { get; } = [DesktopLanguage.Text("Pieza", "Part"), DesktopLanguage.Text("Conjunto", "Assembly")];
    /// <summary>Rows visible after applying the local search filter.</summary>
    public IEnumerable<FusionCatalogEntryRow> Entries => _entries.Where(row => row.Entry.Name.Contains(Search, StringComparison.CurrentCultureIgnoreCase));
    /// <summary>Number of rows currently selected.</summary>
    public int SelectedCount => _entries.Count(row => row.IsSelected);
    /// <summary>User-facing selection counter.</summary>
    public string SelectionLabel => DesktopLanguage.Text($"Selecciona entre 1 y 20 planos del mismo diseño. ({SelectedCount}/20)", $"Select between 1 and 20 drawings from the same design. ({SelectedCount}/20)");
    /// <summary>Readable folder path shown above the list.</summary>
    public string Location => string.Join(" / ", new[] { DesktopLanguage.Text("Proyectos Fusion", "Fusion projects") }
        .Concat(_folders.Select(folder => folder.Name)));
    /// <summary>Whether Fusion reported another batch.</summary>
    public bool HasMore => _nextOffset.HasValue;
    /// <summary>True when the current page contains no rows.</summary>
    public bool HasNoEntries => !IsBusy && _entries.Count == 0;
    /// <summary>Commands to open an item, navigate back, refresh, restart, load more, confirm or cancel.</summary>
    public ICommand OpenEntryCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand RestartCommand { get; }
    public ICommand MoreCommand { get; }
    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }

    /// <summary>Loads the Fusion project list for this modal.</summary>
    public Task StartAsync() => BrowseAsync();

    /// <summary>
    /// A new browse starts at offset 0; an append uses the offset from the previous page, or 0 if
    /// none was stored.
    /// </summary>
    private Task BrowseAsync(bool append = false)
    {
        int offset = append ? _nextOffset ?? 0 : 0;
        if (!append)
        {
            // Clearing the rows and search before the request makes the list show empty while the
            // new page loads.
            _entries.Clear(); _nextOffset = null; Search = string.Empty; NotifyEntries();
        }
        // Location depends on the folder stack, which the calling command has already changed.
        OnPropertyChanged(nameof(Location));
        return RunAsync(new CreateFusionCatalogRequest
        {
            Operation = _folders.Count == 0 ? "Projects" : "Folder", CatalogSessionId = _sessionId,
            FolderId = _folders.Count == 0 ? null : _folders[^1].Id, Offset = offset
        }, append);
    }

    /// <summary>
    /// Shared by browsing and Resolve, so any new request cancels whichever run is still in
    /// progress.
    /// </summary>
    private async Task RunAsync(CreateFusionCatalogRequest request, bool append = false)
    {
        // CancelPending bumps _revision; the captured copy lets this run later detect that a newer
        // run or Dispose replaced it.
        CancelPending(); int revision = _revision;
        // Only Task.Delay observes this token, so a timeout or cancel takes effect between polls,
        // not during an API call.
        _cancellation = new(TimeSpan.FromSeconds(130)); var token = _cancellation.Token; IsBusy = true; Error = null;
        try
        {
            var response = await _api.CreateFusionCatalogAsync(_projectId, request);
            if (!response.Success || response.Data is null) throw new InvalidOperationException(response.Message);
            var current = response.Data;
            // Superseded before _requestId was stored, so CancelPending could not cancel this
            // request and this run cancels it on the server itself.
            if (revision != _revision) { await CancelServerAsync(current.RequestId); return; }
            _requestId = current.RequestId;
            while (current.State is "Pending" or "Running")
            {
                // Shows the worker and hub as soon as the server reports them, while still
                // polling.
                UpdateSource(current); await Task.Delay(750, token);
                response = await _api.GetFusionCatalogAsync(_projectId, current.RequestId);
                // Returns without cancelling on the server, because CancelPending already
                // cancelled the stored request.
                if (revision != _revision) return;
                if (!response.Success || response.Data is null) throw new InvalidOperationException(response.Message);
                current = response.Data;
            }
            // The request reached a final state, so there is nothing left to cancel on the server.
            _requestId = null;
            // Any final state other than Completed, such as a server-side cancel, becomes an error
            // here.
            if (current.State != "Completed" || current.Result is null) throw new InvalidOperationException(current.Error ?? DesktopLanguage.Text("Fusion no respondió a tiempo o se canceló la consulta.", "Fusion timed out or the query was cancelled."));
            // Keeps the previous session id when the response carries none.
            UpdateSource(current); _sessionId = current.CatalogSessionId ?? _sessionId;
            if (request.Operation == "Resolve")
            {
                var value = current.Result.DocumentSet ?? throw new InvalidOperationException("Fusion returned no drawing selection.");
                // The callback runs only after validation succeeds; closing afterwards marks the
                // modal as no longer accepting data.
                FusionDocumentSets.Validate([value]); _selected(value); IsOpen = false; return;
            }
            // Cleared again because rows may have changed while the request was running.
            if (!append) _entries.Clear();
            // Each row gets NotifyEntries, so toggling a checkbox refreshes the counter and the
            // Confirm state.
            foreach (var entry in current.Result.Entries) _entries.Add(new(entry, NotifyEntries));
            _nextOffset = current.Result.NextOffset; NotifyEntries();
        }
        catch (Exception exception)
        {
            // Errors from superseded runs, including the cancellation raised by Task.Delay, are
            // dropped. A 130-second timeout keeps the same revision and is reported here.
            if (revision == _revision)
            {
                Error = DesktopLanguage.Text("No se pudo consultar Fusion. Comprueba la conexión del Worker y abre Fusion con SyviRa. Cierra el selector y vuelve a intentarlo. ", "Could not query Fusion. Check the Worker connection and open Fusion with SyviRa. Close the picker and try again. ") + exception.Message;
                // Cancels the server request this run left pending, then forgets it.
                if (_requestId is { } id) await CancelServerAsync(id); _requestId = null;
            }
        }
        finally
        {
            // A superseded run leaves IsBusy and the token alone because they now belong to the
            // newer run.
            if (revision == _revision) { IsBusy = false; _cancellation?.Dispose(); _cancellation = null; }
        }
    }

    private void UpdateSource(FusionCatalogStatus status)
    {
        // Leaves the previous text in place when the status has no source.
        if (status.Source is { } source) Source = DesktopLanguage.Text("Equipo: " + source.WorkerName + " · Hub: " + source.HubName, "Computer: " + source.WorkerName + " · Hub: " + source.HubName);
    }

    /// <summary>
    /// Raises every property derived from the rows, plus command states, after the list or a
    /// selection changes.
    /// </summary>
    private void NotifyEntries()
    {
        OnPropertyChanged(nameof(Entries)); OnPropertyChanged(nameof(SelectionLabel));
        OnPropertyChanged(nameof(HasMore)); OnPropertyChanged(nameof(HasNoEntries)); NotifyCommands();
    }

    /// <summary>Revalidates confirm/load buttons after every asynchronous state transition.</summary>
    private void NotifyCommands()
    {
        // CancelCommand is left out because it has no can-execute condition.
        foreach (var command in new ICommand[] { OpenEntryCommand, BackCommand, RefreshCommand, RestartCommand,
            MoreCommand, ConfirmCommand }) if (command is IRelayCommand relay) relay.NotifyCanExecuteChanged();
    }
    /// <summary>
    /// Failures are ignored, so a cancel never raises an error in the modal.
    /// </summary>
    private async Task CancelServerAsync(Guid id) { try { await _api.CancelFusionCatalogAsync(_projectId, id); } catch { } }

    private void CancelPending()
    {
        // Incrementing first invalidates the running RunAsync before its token is cancelled.
        _revision++;
        _cancellation?.Cancel(); _cancellation?.Dispose(); _cancellation = null;
        // Started without awaiting, so cancelling never blocks the caller.
        if (_requestId is { } id) _ = CancelServerAsync(id); _requestId = null;
    }

    /// <summary>
    /// Clears IsBusy directly, because the cancelled run's finally block sees a changed revision
    /// and skips its own reset.
    /// </summary>
    public void Dispose()
    {
        CancelPending();
        IsOpen = false;
        IsBusy = false;
    }
}

/// <summary>Observable catalog row with an independently testable selection state.</summary>
public sealed class FusionCatalogEntryRow(FusionCatalogEntry entry, Action changed) : ObservableObject
{
    /// <summary>
    /// Setting the same value again does not call the change callback.
    /// </summary>
    private bool _isSelected;
    /// <summary>Read-only selectable Fusion drawing/item.</summary>
    public FusionCatalogEntry Entry { get; } = entry;
    /// <summary>True for version-backed drawings; false for folders.</summary>
    public bool IsDrawing => Entry.Kind == "Drawing";
    /// <summary>True for project folders.</summary>
    public bool IsContainer => !IsDrawing;
    /// <summary>User-facing row label with resource version when supplied by Fusion.</summary>
    public string Label => IsDrawing ? Entry.Name + " · v" + Entry.Version : Entry.Name;
    /// <summary>Interactable selection state used by SyviRa's import action.</summary>
    public bool IsSelected { get => _isSelected; set { if (SetProperty(ref _isSelected, value)) changed(); } }
}
