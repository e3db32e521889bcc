/*
 * Shows a JSON array of objects as a searchable, sortable, editable grid and writes edits back
 * through a caller-supplied save callback. LoadSnapshot turns the JSON into a DataTable with
 * generated column names and per-column types, and Filter builds the visible row list from the
 * table's sorted view. Cell edits mark the window dirty and restart a 400 ms autosave timer.
 * SaveChangesAsync writes only the changed cells into a copy of the loaded JSON, sends it, and
 * reloads from the response. The flags _editing, _dirty, _saving, _refreshing and _closed
 * coordinate autosave, live polling and closing so that no reload overwrites pending edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.Views;

public sealed class LookupTableDataWindow : Window
{
    /// <summary>
    /// Replaced on every LoadSnapshot; the grid sees its rows only through the list that Filter
    /// builds.
    /// </summary>
    DataTable _table = new();
    /// <summary>
    /// When null, the grid is read-only and SaveChangesAsync reports success without saving
    /// anything.
    /// </summary>
    readonly Func<string, Task<string>>? _saveData;
    readonly Func<bool> _confirmCloseWithoutSaving;
    string[] _readOnlyColumns = [];
    /// <summary>
    /// The last loaded snapshot as mutable nodes: SerializeChanges clones it and overwrites only
    /// changed cells, and live refresh compares new data against it.
    /// </summary>
    JsonArray _originalJson = [];
    bool _dirty;
    /// <summary>
    /// Set while LoadSnapshot fills the table so that filling does not count as an edit.
    /// </summary>
    bool _loading;
    bool _refreshing;
    DispatcherTimer? _liveTimer;
    bool _closed;
    bool _saving;
    bool _allowClose;
    bool _closing;
    bool _editing;
    /// <summary>
    /// Debounce: QueueAutoSave restarts it, so a save runs 400 ms after the last finished edit.
    /// </summary>
    readonly DispatcherTimer _autoSaveTimer = new() { Interval = TimeSpan.FromMilliseconds(400) };
    /// <summary>
    /// Holds the generated column name (the SortMemberPath, e.g. "Column2"), not the header text.
    /// </summary>
    string? _sortColumn;
    ListSortDirection _sortDirection;

    public bool HasPendingChanges => _dirty;

    public Button SourceButton { get; } = new()
    {
        Content = UiText.Get("TableData_SqlSource"),
        Padding = new Thickness(12, 8, 12, 8),
        Margin = new Thickness(8, 0, 0, 0)
    };

    public TextBlock SaveStatus { get; } = new()
    {
        TextWrapping = TextWrapping.Wrap
    };

    public DataGrid DataGrid { get; } = new();
    public TextBox SearchBox { get; } = new();
    public TextBlock RowCount { get; } = new();

    public LookupTableDataWindow(
        LookupTableDto table,
        Func<string, Task<string>>? saveData = null,
        Func<Task<string>>? configureSource = null,
        Func<bool>? confirmCloseWithoutSaving = null)
    {
        _saveData = saveData;
        // The default prompt returns true only when the user picks Yes; No is the default button.
        _confirmCloseWithoutSaving = confirmCloseWithoutSaving
            ?? (() => MessageBox.Show(
                    this,
                    UiText.Get("TableData_CloseUnsaved"),
                    UiText.Get("TableData_CloseTitle"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No) == MessageBoxResult.Yes);
        Title = UiText.Format("TableData_Title", table.Name, typeof(LookupTableDataWindow).Assembly.GetName().Version?.ToString(3));
        Width = 1200;
        Height = 760;
        MinWidth = 700;
        MinHeight = 450;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Background = Brushes.White;

        var root = new Grid { Margin = new Thickness(20) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        root.Children.Add(new TextBlock
        {
            Text = table.Name,
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 12)
        });

        var search = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        search.Children.Add(new TextBlock
        {
            Text = UiText.Get("TableData_Search"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        });
        SearchBox.Padding = new Thickness(8);
        search.Children.Add(SearchBox);
        Grid.SetRow(search, 1);
        root.Children.Add(search);

        DataGrid.IsReadOnly = saveData is null;
        // Stops a pending autosave so that a save never commits a cell the user is still typing
        // in.
        DataGrid.BeginningEdit += (_, _) =>
        {
            _editing = true;
            _autoSaveTimer.Stop();
        };
        DataGrid.CellEditEnding += (_, _) =>
        {
            // Deferred at Background priority so the edited value reaches the row first, which
            // sets _dirty through ColumnChanged before QueueAutoSave checks it.
            Dispatcher.BeginInvoke(() =>
            {
                _editing = false;
                QueueAutoSave();
            }, DispatcherPriority.Background);
        };
        _autoSaveTimer.Tick += async (_, _) =>
        {
            // The conditions are checked again because editing or closing may have started since
            // the timer began.
            _autoSaveTimer.Stop();
            if (_dirty && !_editing && !_closed)
            {
                await SaveChangesAsync();
            }
        };
        Closed += (_, _) =>
        {
            _closed = true;
            _autoSaveTimer.Stop();
        };
        DataGrid.AutoGenerateColumns = false;
        DataGrid.CanUserSortColumns = true;
        DataGrid.Sorting += SortColumn;
        DataGrid.CanUserAddRows = false;
        DataGrid.CanUserDeleteRows = false;
        DataGrid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
        DataGrid.SelectionMode = DataGridSelectionMode.Extended;
        DataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
        DataGrid.HeadersVisibility = DataGridHeadersVisibility.All;
        DataGrid.GridLinesVisibility = DataGridGridLinesVisibility.All;
        DataGrid.RowHeaderWidth = 55;
        DataGrid.MinColumnWidth = 110;
        DataGrid.EnableRowVirtualization = true;
        DataGrid.EnableColumnVirtualization = true;
        DataGrid.AlternatingRowBackground = new SolidColorBrush(Color.FromRgb(245, 245, 245));
        // Numbers rows by their position in the current filtered list, so the first visible row is
        // always "1".
        DataGrid.LoadingRow += (_, args) => args.Row.Header = (args.Row.GetIndex() + 1).ToString();
        Grid.SetRow(DataGrid, 2);
        root.Children.Add(DataGrid);

        var footer = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var closeButton = new Button
        {
            Content = UiText.Get("TableData_Close"),
            Padding = new Thickness(20, 8, 20, 8),
            IsCancel = true
        };
        closeButton.Click += (_, _) => Close();
        DockPanel.SetDock(closeButton, Dock.Right);
        footer.Children.Add(closeButton);
        DockPanel.SetDock(SourceButton, Dock.Right);
        footer.Children.Add(SourceButton);
        // The click handler's null-forgiving call depends on the button being hidden when no
        // callback was given.
        SourceButton.Visibility = configureSource is null ? Visibility.Collapsed : Visibility.Visible;
        SourceButton.Click += async (_, _) =>
        {
            SourceButton.IsEnabled = false;
            try
            {
                SaveStatus.Text = await configureSource!();
            }
            catch (Exception exception)
            {
                SaveStatus.Text = exception.Message;
            }
            finally
            {
                SourceButton.IsEnabled = true;
            }
        };
        var footerContent = new StackPanel();
        footerContent.Children.Add(RowCount);
        footerContent.Children.Add(SaveStatus);
        footer.Children.Add(footerContent);
        Grid.SetRow(footer, 3);
        root.Children.Add(footer);
        Content = root;

        // Because the handler is async, e.Cancel is set before the first await. The close is
        // always cancelled first and reissued through Close after _allowClose is set, and that
        // second pass returns immediately.
        Closing += async (_, e) =>
        {
            if (_allowClose || _closed)
            {
                return;
            }
            e.Cancel = true;
            // A save or an earlier close attempt is already running, so the user is only asked
            // whether to discard; no second save starts.
            if (_saving || _closing)
            {
                if (_confirmCloseWithoutSaving())
                {
                    _allowClose = true;
                    _ = Dispatcher.BeginInvoke(Close);
                }
                return;
            }
            _closing = true;
            try
            {
                var saved = await SaveChangesAsync();
                // SaveChangesAsync also returns true when nothing is dirty or no save callback
                // exists, so the window closes without a prompt in those cases.
                if (!saved && !_confirmCloseWithoutSaving())
                {
                    return;
                }
                _allowClose = true;
                if (!_closed)
                {
                    // Close is called again outside this Closing event so that the window can
                    // actually close.
                    await Dispatcher.InvokeAsync(Close);
                }
            }
            finally
            {
                _closing = false;
            }
        };

        // If the data is malformed, the grid stays empty, search is disabled and the search
        // handler is never attached.
        try
        {
            LoadSnapshot(table.DataJson);
            DataGrid.ItemsSource = _table.DefaultView;
            SearchBox.TextChanged += (_, _) => Filter();
            Filter();
        }
        catch (JsonException)
        {
            RowCount.Text = UiText.Get("TableData_InvalidJson");
            SearchBox.IsEnabled = false;
        }
    }

    /// <summary>
    /// Makes three passes over the array: collect columns in first-seen order, choose each column's
    /// type, then fill the rows.
    /// </summary>
    void LoadSnapshot(string json)
    {
        _loading = true;
        try
        {
            DataGrid.ItemsSource = null;
            DataGrid.Columns.Clear();
            _table = new DataTable();
            // Malformed text makes Parse throw JsonException, as do the root and row shape checks
            // below.
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind is not JsonValueKind.Array)
            {
                throw new JsonException();
            }

            // Maps each JSON property name to a generated name; e.g.
            // [{"id":1},{"name":"a","id":2}] gives id→Column0 and name→Column1, so bindings and
            // sort strings use only the generated names.
            var columns = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var row in document.RootElement.EnumerateArray())
            {
                if (row.ValueKind is not JsonValueKind.Object)
                {
                    throw new JsonException();
                }

                foreach (var property in row.EnumerateObject())
                {
                    if (!columns.ContainsKey(property.Name))
                    {
                        var internalName = $"Column{columns.Count}";
                        columns.Add(property.Name, internalName);
                        _table.Columns.Add(internalName, typeof(string));
                        DataGrid.Columns.Add(new DataGridTextColumn
                        {
                            Header = property.Name,
                            SortMemberPath = internalName,
                            CanUserSort = true,
                            Binding = new System.Windows.Data.Binding($"[{internalName}]"),
                            Width = DataGridLength.SizeToCells
                        });
                    }
                }
            }

            foreach (var name in columns)
            {
                var values = document.RootElement.EnumerateArray()
                    .Where(row => row.TryGetProperty(name.Key, out var value) && value.ValueKind is not JsonValueKind.Null)
                    .Select(row => row.GetProperty(name.Key))
                    .ToArray();
                // A column becomes decimal only if every non-null value is a number that fits in a
                // decimal, e.g. 1 and 2.5. Values such as 1 with "x" keep it string, and so does a
                // column whose values are all null or missing.
                if (values.Length > 0 && values.All(value => value.ValueKind is JsonValueKind.Number && value.TryGetDecimal(out _)))
                {
                    _table.Columns[name.Value]!.DataType = typeof(decimal);
                }
                else if (values.Length > 0 && values.All(value => value.ValueKind is JsonValueKind.True or JsonValueKind.False))
                {
                    _table.Columns[name.Value]!.DataType = typeof(bool);
                }
            }

            foreach (var row in document.RootElement.EnumerateArray())
            {
                var record = _table.NewRow();
                foreach (var property in row.EnumerateObject())
                {
                    var internalName = columns[property.Name];
                    var type = _table.Columns[internalName]!.DataType;
                    // Null becomes DBNull, and a property missing from a row also leaves DBNull.
                    // Strings appear unquoted; any other value in a string column shows its raw
                    // JSON text, e.g. {"a":1} or 5.
                    record[internalName] = property.Value.ValueKind is JsonValueKind.Null
                        ? DBNull.Value
                        : type == typeof(decimal)
                            ? property.Value.GetDecimal()
                            : type == typeof(bool)
                                ? property.Value.GetBoolean()
                                : property.Value.ValueKind is JsonValueKind.String
                                    ? property.Value.GetString() ?? ""
                                    : property.Value.GetRawText();
                }
                _table.Rows.Add(record);
            }
            // Parsed a second time as a mutable JsonArray because JsonDocument is read-only.
            _originalJson = JsonNode.Parse(json)!.AsArray();
            // Makes the loaded values the Original version, so SerializeChanges treats only later
            // edits as differences.
            _table.AcceptChanges();
            // Attached to each new table, because LoadSnapshot replaces the table.
            _table.ColumnChanged += (_, _) =>
            {
                if (_loading)
                {
                    return;
                }
                _dirty = true;
                QueueAutoSave();
                SaveStatus.Text = UiText.Get("TableData_Pending");
            };
            foreach (DataGridColumn column in DataGrid.Columns)
            {
                // Columns were just recreated, so the read-only list from the last
                // RefreshSqlSourceAsync is applied again, matched by JSON property name.
                column.IsReadOnly = _readOnlyColumns.Contains(column.Header.ToString()!, StringComparer.Ordinal);
            }
            // A sort on e.g. Column3 is dropped when the new snapshot has only three columns.
            if (_sortColumn is not null && !_table.Columns.Contains(_sortColumn))
            {
                _sortColumn = null;
            }
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Polls every 5 seconds and refreshes once at once; calling it again stops the previous timer.
    /// </summary>
    public void StartLiveUpdates(
        Func<Task<LookupTableDto>> load,
        Action<LookupTableDto> accepted)
    {
        _liveTimer?.Stop();
        _liveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _liveTimer.Tick += async (_, _) => await RefreshLiveDataAsync(load, accepted);
        Closed += (_, _) =>
        {
            _closed = true;
            _liveTimer.Stop();
        };
        _liveTimer.Start();
        _ = RefreshLiveDataAsync(load, accepted);
    }

    public async Task RefreshLiveDataAsync(
        Func<Task<LookupTableDto>> load,
        Action<LookupTableDto> accepted)
    {
        // Skipped while any edit, pending change, save or earlier refresh exists, so a reload
        // never discards local work. Checked again after the await because editing can start
        // during the load.
        if (_editing || _dirty || _saving || _refreshing || _closed)
        {
            return;
        }
        _refreshing = true;
        try
        {
            var table = await load();
            if (_editing || _dirty || _saving || _closed)
            {
                return;
            }
            // DeepEquals compares structure rather than text, so a formatting-only difference
            // neither reloads nor calls accepted.
            if (!JsonNode.DeepEquals(_originalJson, JsonNode.Parse(table.DataJson)))
            {
                LoadSnapshot(table.DataJson);
                Filter();
                accepted(table);
            }
            SaveStatus.Text = UiText.Get("TableData_LiveUpdated");
        }
        catch (Exception)
        {
            // With pending edits, the failure message does not overwrite the pending status.
            if (!_dirty && !_closed)
            {
                SaveStatus.Text = UiText.Get("TableData_LiveFailed");
            }
        }
        finally
        {
            _refreshing = false;
        }
    }

    void SortColumn(object sender, DataGridSortingEventArgs e)
    {
        // Sorting is handled here because the grid shows a plain list; the sort goes onto
        // DefaultView and Filter rebuilds the list. Clicking A gives ascending, A again
        // descending, A again ascending, and B then ascending.
        e.Handled = true;
        _sortDirection = _sortColumn == e.Column.SortMemberPath && _sortDirection == ListSortDirection.Ascending
            ? ListSortDirection.Descending
            : ListSortDirection.Ascending;
        _sortColumn = e.Column.SortMemberPath;
        foreach (DataGridColumn column in DataGrid.Columns)
        {
            column.SortDirection = null;
        }
        e.Column.SortDirection = _sortDirection;
        Filter();
    }

    void Filter()
    {
        // A cell that cannot commit, e.g. "abc" in a decimal column, leaves the view unchanged
        // until it is fixed.
        if (!DataGrid.CommitEdit(DataGridEditingUnit.Cell, true) || !DataGrid.CommitEdit(DataGridEditingUnit.Row, true))
        {
            SaveStatus.Text = UiText.Get("TableData_FixCellFirst");
            return;
        }
        var term = SearchBox.Text.Trim();
        if (_sortColumn is not null)
        {
            // Produces a DataView sort string such as "Column2 DESC".
            _table.DefaultView.Sort = _sortColumn + (_sortDirection == ListSortDirection.Ascending ? " ASC" : " DESC");
        }
        // A row matches when any cell's text contains the term, ignoring case; booleans match as
        // "True" or "False", and DBNull matches only an empty term.
        var rows = _table.DefaultView
            .Cast<DataRowView>()
            .Where(row => term.Length == 0 || row.Row.ItemArray.Any(value =>
                (value?.ToString() ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        // The grid gets a fixed list, so the row set changes only when Filter runs again.
        DataGrid.ItemsSource = rows;
        foreach (DataGridColumn column in DataGrid.Columns)
        {
            column.SortDirection = column.SortMemberPath == _sortColumn ? _sortDirection : null;
        }
        // E.g. "12 / 40" followed by the rows hint: visible rows over all rows.
        RowCount.Text = $"{rows.Count} / {_table.Rows.Count} {UiText.Get("TableData_RowsHint")}";
    }

    public async Task RefreshSqlSourceAsync(Func<Task<SqlTableSourceInfo>> load)
    {
        try
        {
            var info = await load();
            // A null list clears all read-only columns.
            _readOnlyColumns = info.ReadOnlyColumns ?? [];
            foreach (DataGridColumn column in DataGrid.Columns)
            {
                column.IsReadOnly = _readOnlyColumns.Contains(column.Header.ToString()!, StringComparer.Ordinal);
            }
            // While edits are pending, the pending status stays in place.
            if (!_dirty)
            {
                SaveStatus.Text = info.Linked
                    ? UiText.Format("TableData_SqlLinked", info.Server, info.Database, info.Schema, info.Table)
                    : UiText.Get("TableData_JsonTable");
            }
        }
        catch (Exception)
        {
            SaveStatus.Text = UiText.Get("TableData_SourceFailed");
        }
    }

    /// <summary>
    /// Row indexes line up with _originalJson because rows cannot be added or deleted and sorting
    /// affects only the view. Column indexes line up with DataGrid.Columns because LoadSnapshot
    /// creates both together.
    /// </summary>
    string SerializeChanges()
    {
        var result = (JsonArray)_originalJson.DeepClone();
        for (var rowIndex = 0; rowIndex < _table.Rows.Count; rowIndex++)
        {
            DataRow row = _table.Rows[rowIndex];
            for (var columnIndex = 0; columnIndex < _table.Columns.Count; columnIndex++)
            {
                // Equals compares the boxed values, so a cell edited back to its loaded value is
                // not written.
                if (Equals(row[columnIndex], row[columnIndex, DataRowVersion.Original]))
                {
                    continue;
                }

                var column = DataGrid.Columns[columnIndex].Header.ToString()!;
                var edited = row[columnIndex];
                JsonNode? converted;
                if (edited is DBNull)
                {
                    converted = null;
                }
                else if (edited is decimal number)
                {
                    converted = JsonValue.Create(number);
                }
                else if (edited is bool flag)
                {
                    converted = JsonValue.Create(flag);
                }
                else
                {
                    // A missing or null original is neither a container nor a number nor a
                    // boolean, so the edit is stored as a JSON string.
                    var original = _originalJson[rowIndex]![column];
                    // Object or array text must parse to the same kind; e.g. editing [1] to {}
                    // throws, and text that is not valid JSON throws from Parse.
                    if (original is JsonObject or JsonArray)
                    {
                        converted = JsonNode.Parse(edited.ToString()!);
                        if (converted?.GetValueKind() != original.GetValueKind())
                        {
                            throw new JsonException(UiText.Format("TableData_ColumnJsonType", column));
                        }
                    }
                    else if (original?.GetValueKind() is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False)
                    {
                        converted = JsonNode.Parse(edited.ToString()!);
                        var editedKind = converted?.GetValueKind();
                        if (original.GetValueKind() == JsonValueKind.Number
                                ? editedKind != JsonValueKind.Number
                                : editedKind is not JsonValueKind.True and not JsonValueKind.False)
                        {
                            throw new JsonException(UiText.Format("TableData_ColumnType", column));
                        }
                    }
                    else
                    {
                        converted = JsonValue.Create(edited.ToString()!);
                    }
                }

                // Writes only into the clone, and adds the property when the original row lacked
                // it.
                result[rowIndex]![column] = converted;
            }
        }
        return result.ToJsonString();
    }

    /// <summary>
    /// Restarts the debounce only when there is something to save and no save, edit or close is in
    /// progress.
    /// </summary>
    void QueueAutoSave()
    {
        _autoSaveTimer.Stop();
        if (_dirty && !_saving && !_editing && !_closed && _saveData is not null)
        {
            _autoSaveTimer.Start();
        }
    }

    /// <summary>
    /// Returns false only when another save is running, a cell cannot commit, or the save fails;
    /// the close logic relies on this.
    /// </summary>
    public async Task<bool> SaveChangesAsync()
    {
        _autoSaveTimer.Stop();
        if (_saving)
        {
            return false;
        }
        if (_saveData is null)
        {
            return true;
        }
        if (!DataGrid.CommitEdit(DataGridEditingUnit.Cell, true) || !DataGrid.CommitEdit(DataGridEditingUnit.Row, true))
        {
            SaveStatus.Text = UiText.Get("TableData_FixCellsToSave");
            return false;
        }
        // Ends any row still in edit mode, so its proposed values become current before the dirty
        // check and serialization.
        foreach (DataRow row in _table.Rows)
        {
            row.EndEdit();
        }
        if (!_dirty)
        {
            return true;
        }
        _saving = true;
        SourceButton.IsEnabled = false;
        // The grid is locked so that no edit lands between sending the data and reloading the
        // response.
        DataGrid.IsReadOnly = true;
        try
        {
            var json = SerializeChanges();
            var responseJson = await _saveData(json);
            // The response becomes the new snapshot and its Original values, so _dirty is cleared
            // only after the reload succeeds.
            LoadSnapshot(responseJson);
            _dirty = false;
            Filter();
            SaveStatus.Text = UiText.Get("TableData_Saved");
            return true;
        }
        catch (Exception exception)
        {
            // The edits and _dirty stay in place; nothing requeues a save until the next finished
            // edit or a close attempt.
            SaveStatus.Text = UiText.Format("TableData_SaveFailed", exception.Message);
            return false;
        }
        finally
        {
            _saving = false;
            SourceButton.IsEnabled = true;
            DataGrid.IsReadOnly = false;
        }
    }
}
