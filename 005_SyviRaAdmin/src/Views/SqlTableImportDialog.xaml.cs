/*
 * Lets the user pick a SQL Server table or view through the API: they enter connection details,
 * connect to list databases, choose a database to list its objects, then read one to preview it
 * before accepting. Every API call goes through Run, which sets the shared busy flag, disables the
 * inputs and turns any exception into a status message. Connection() rebuilds the request from the
 * current control state on each call, so the databases and tables selected at that moment decide
 * what is fetched. Saved connection profiles are listed, loaded, saved and deleted through the
 * same API. A successful connect, database choice or read also saves the current profile.
 */
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyviRa.Admin.Services;
using Refit;

namespace SyviRa.Admin.Views;

public sealed partial class SqlTableImportDialog : Window
{
    private readonly ISyviRaApi api;
    /// <summary>
    /// Set only by Run. While true it blocks a second Run, window closing, profile loading and the
    /// databases selection handler.
    /// </summary>
    private bool busy;
    /// <summary>
    /// True while the profile list is being replaced, so the SelectionChanged that the new
    /// ItemsSource raises does not load a profile.
    /// </summary>
    private bool loadingProfiles;

    /// <summary>
    /// Builds a fresh request from the controls on every read, including whatever database and
    /// table are selected then.
    /// </summary>
    public SqlImportConnection SelectedConnection => Connection();

    /// <summary>
    /// Only relabels the title, the import button and the hint; the dialog behaves the same.
    /// </summary>
    public void UseAsSourceSelector()
    {
        Title = UiText.Get("SqlImport_SourceTitle");
        import.Content = UiText.Get("SqlImport_LinkTable");
        status.Text = UiText.Get("SqlImport_SourceHint");
    }

    public SqlTableImportDialog(ISyviRaApi api)
    {
        this.api = api;
        InitializeComponent();
        rowCount.Text = UiText.Rows(0);
        Loaded += async (_, _) =>
        {
            server.Focus();
            await ReloadProfiles();
        };
        savedProfiles.SelectionChanged += async (_, _) => await LoadSelectedProfile();
        saveProfile.Click += async (_, _) => await Run(async () =>
        {
            await SaveProfile();
            status.Text = UiText.Get("SqlImport_ProfileSaved");
        });
        deleteProfile.Click += async (_, _) => await DeleteSelectedProfile();
        RefreshControls();
        // Editing the server or user clears the profile name and preferred database, so the next
        // connect no longer auto-selects the loaded profile's database and table.
        server.TextChanged += (_, _) =>
        {
            profileName.Clear();
            preferredDatabase = "";
            ResetConnection();
        };
        user.TextChanged += (_, _) =>
        {
            profileName.Clear();
            preferredDatabase = "";
            ResetConnection();
        };
        // A password change invalidates the connection but keeps the profile name and preferences.
        password.PasswordChanged += (_, _) => ResetConnection();
        windows.Click += (_, _) =>
        {
            user.IsEnabled = password.IsEnabled = windows.IsChecked != true;
            ResetConnection();
        };
        encryption.SelectionChanged += (_, _) => ResetConnection();
        trust.Click += (_, _) => ResetConnection();
        connect.Click += async (_, _) => await Run(async () =>
        {
            databases.ItemsSource = null;
            tables.ItemsSource = null;
            ClearPreview();
            var found = await api.GetImportDatabasesAsync(Connection());
            databases.ItemsSource = found;
            // Selecting the database here raises databases.SelectionChanged, but that handler
            // returns at once because busy is true, so the tables are fetched explicitly below.
            // Connection() then already carries the database.
            if (found.Contains(preferredDatabase))
            {
                databases.SelectedItem = preferredDatabase;
                var availableTables = await api.GetImportTablesAsync(Connection());
                tables.ItemsSource = availableTables;
                // Null when the profile's schema and name pair is no longer present, which leaves
                // Read disabled.
                tables.SelectedItem = availableTables.FirstOrDefault(t => t.Schema == preferredSchema && t.Name == preferredTable);
            }
            // Saving failures only show a message box, so the connect still counts as successful.
            await TrySaveProfile();
            connectionBadge.Text = UiText.Get("SqlImport_Connected");
            connectionBadge.Foreground = new SolidColorBrush(Color.FromRgb(160, 222, 179));
            status.Text = UiText.Get(found.Count > 0 ? "SqlImport_ConnectedHint" : "SqlImport_NoDatabases");
        });
        databases.SelectionChanged += async (_, _) =>
        {
            if (busy) return;
            tables.ItemsSource = null;
            ClearPreview();
            if (databases.SelectedItem is string) await Run(async () =>
            {
                var found = await api.GetImportTablesAsync(Connection());
                tables.ItemsSource = found;
                await TrySaveProfile();
                status.Text = UiText.Get(found.Count > 0 ? "SqlImport_SelectObject" : "SqlImport_NoObjects");
            });
        };
        tables.SelectionChanged += (_, _) =>
        {
            ClearPreview();
            RefreshControls();
        };
        read.Click += async (_, _) =>
        {
            ClearPreview();
            if (tables.SelectedItem is not SqlImportTable selected)
            {
                status.Text = UiText.Get("SqlImport_ChooseObject");
                return;
            }
            await Run(async () =>
            {
                var result = await api.ReadImportTableAsync(Connection());
                using var document = JsonDocument.Parse(result.DataJson);
                var dataTable = new DataTable();
                // The full JSON array is kept in DataJson; only the first 20 rows are shown. A
                // non-array root throws, and Run reports that as a bad response.
                var rows = document.RootElement.EnumerateArray().Take(20).ToArray();
                // Columns are the union of property names across those rows, all typed as string,
                // so rows missing a property leave that cell empty.
                foreach (var row in rows)
                    foreach (var property in row.EnumerateObject())
                        if (!dataTable.Columns.Contains(property.Name)) dataTable.Columns.Add(property.Name, typeof(string));
                foreach (var row in rows)
                {
                    var data = dataTable.NewRow();
                    foreach (var property in row.EnumerateObject())
                        data[property.Name] = property.Value.ValueKind == JsonValueKind.Null ? "—" : property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                    dataTable.Rows.Add(data);
                }
                preview.ItemsSource = dataTable.DefaultView;
                preview.Visibility = rows.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                emptyState.Visibility = rows.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
                emptyTitle.Text = UiText.Get(selected.IsView ? "SqlImport_EmptyView" : "SqlImport_EmptyTable");
                emptyHint.Text = UiText.Get("SqlImport_EmptySourceHint");
                DataJson = result.DataJson;
                TableName = selected.Name;
                // The count comes from the server and can exceed the 20 previewed rows.
                rowCount.Text = UiText.Rows(result.RowCount);
                previewSubtitle.Text = selected.Label;
                status.Text = UiText.Format(selected.IsView ? "SqlImport_ViewReady" : "SqlImport_TableReady", result.RowCount);
                // Saving again now stores the chosen database, schema and table in the profile.
                await TrySaveProfile();
                import.IsEnabled = true;
            });
        };
        import.Click += (_, _) => { if (!string.IsNullOrEmpty(DataJson)) { DialogResult = true; } };
        // Closing is refused mid-request so the pending continuation never touches a closed
        // window.
        Closing += (_, e) => { if (busy) e.Cancel = true; };
    }

    private async Task ReloadProfiles()
    {
        loadingProfiles = true;
        try
        {
            // Errors are swallowed into the status text and never propagate to the caller.
            savedProfiles.ItemsSource = await api.GetSqlProfilesAsync();
        }
        catch
        {
            status.Text = UiText.Get("SqlImport_ProfilesFailed");
        }
        finally
        {
            loadingProfiles = false;
            RefreshControls();
        }
    }

    private async Task SaveProfile()
    {
        var name = profileName.Text.Trim();
        // With no name given one is built, e.g. server "db01" and user "sa" give "db01 · sa"; with
        // Windows checked, "db01 · Windows".
        if (name.Length == 0) name = $"{server.Text.Trim()} · {(windows.IsChecked == true ? "Windows" : user.Text.Trim())}";
        if (name.Length > 100) name = name[..100];
        // A name that is already saved is sent again, so a repeated connect re-sends the same
        // profile.
        await api.SaveSqlProfileAsync(new SqlConnectionProfile { Name = name, Connection = Connection() });
        profileName.Text = name;
        // Rewriting the list goes through ReloadProfiles so its guard stops the resulting
        // selection from reloading this profile.
        await ReloadProfiles();
    }

    private async Task TrySaveProfile()
    {
        try { await SaveProfile(); }
        catch { MessageBox.Show(this, UiText.Get("SqlImport_ProfileNotSaved"), UiText.Get("SqlImport_ProfileNotSavedTitle"), MessageBoxButton.OK, MessageBoxImage.Information); }
    }

    private void RefreshControls()
    {
        // Connect needs a server plus either Windows authentication or a non-blank user and a
        // non-empty password.
        connect.IsEnabled = !busy && !string.IsNullOrWhiteSpace(server.Text) &&
            (windows.IsChecked == true || (!string.IsNullOrWhiteSpace(user.Text) && password.Password.Length > 0));
        savedProfiles.IsEnabled = profileName.IsEnabled = !busy;
        saveProfile.IsEnabled = !busy && !string.IsNullOrWhiteSpace(server.Text);
        deleteProfile.IsEnabled = !busy && savedProfiles.SelectedItem is SqlProfileSummary;
        databases.IsEnabled = !busy && databases.Items.Count > 0;
        tables.IsEnabled = !busy && tables.Items.Count > 0;
        read.IsEnabled = !busy && tables.SelectedItem is SqlImportTable;
    }

    private async Task LoadSelectedProfile()
    {
        if (loadingProfiles || busy || savedProfiles.SelectedItem is not SqlProfileSummary selected) return;
        await Run(async () =>
        {
            var profile = await api.GetSqlProfileAsync(selected.Name);
            var connection = profile.Connection;
            // Each assignment raises its change handler, which clears the profile name and
            // preferences and resets the connection. That is why the name and preferences are set
            // only after these lines.
            server.Text = connection.Server;
            user.Text = connection.User;
            password.Password = connection.Password;
            // Index 0 means encrypt and 1 means no encryption, mirroring Connection().
            encryption.SelectedIndex = connection.Encrypt ? 0 : 1;
            windows.IsChecked = connection.IntegratedSecurity;
            trust.IsChecked = connection.TrustServerCertificate;
            // Loading fills the fields but does not connect; the user still presses Connect.
            user.IsEnabled = password.IsEnabled = !connection.IntegratedSecurity;
            ResetConnection();
            profileName.Text = profile.Name;
            preferredDatabase = connection.Database;
            preferredSchema = connection.Schema;
            preferredTable = connection.Table;
            status.Text = UiText.Get("SqlImport_ProfileLoaded");
        });
    }

    private async Task DeleteSelectedProfile()
    {
        if (savedProfiles.SelectedItem is not SqlProfileSummary selected) return;
        await Run(async () =>
        {
            await api.DeleteSqlProfileAsync(selected.Name);
            // Reloading first means the deleted entry is gone before the name box is cleared.
            await ReloadProfiles();
            profileName.Clear();
            status.Text = UiText.Get("SqlImport_ProfileDeleted");
        });
    }

    /// <summary>
    /// Taken from the last loaded profile and used only by the connect handler to reselect its
    /// database and table.
    /// </summary>
    private string preferredDatabase = "";
    private string preferredSchema = "";
    private string preferredTable = "";

    /// <summary>
    /// Full JSON of the last successful read and its object name. They are empty until then and
    /// reset by ClearPreview. Import accepts only when DataJson is non-empty.
    /// </summary>
    public string DataJson { get; private set; } = "";
    public string TableName { get; private set; } = "";

    private void ClearPreview()
    {
        DataJson = ""; TableName = "";
        preview.ItemsSource = null;
        import.IsEnabled = false;
        preview.Visibility = Visibility.Collapsed;
        emptyState.Visibility = Visibility.Visible;
        rowCount.Text = UiText.Rows(0);
        previewSubtitle.Text = UiText.Get("SqlImport_PreviewSubtitle");
        emptyTitle.Text = UiText.Get("SqlImport_EmptyTitle");
        emptyHint.Text = UiText.Get("SqlImport_EmptyHint");
    }

    /// <summary>
    /// Any change to connection inputs drops the listed databases, tables and preview, since they
    /// belong to the old connection.
    /// </summary>
    private void ResetConnection()
    {
        databases.ItemsSource = null;
        tables.ItemsSource = null;
        ClearPreview();
        connectionBadge.Text = UiText.Get("SqlImport_NotConnected");
        connectionBadge.Foreground = new SolidColorBrush(Color.FromRgb(212, 215, 221));
        status.Text = UiText.Get("SqlImport_StartHint");
        RefreshControls();
    }

    private SqlImportConnection Connection() => new()
    {
        Server = server.Text.Trim(),
        User = user.Text.Trim(),
        Password = password.Password,
        IntegratedSecurity = windows.IsChecked == true,
        Encrypt = encryption.SelectedIndex != 1,
        TrustServerCertificate = trust.IsChecked == true,
        Database = databases.SelectedItem as string ?? "",
        Schema = (tables.SelectedItem as SqlImportTable)?.Schema ?? "",
        Table = (tables.SelectedItem as SqlImportTable)?.Name ?? ""
    };

    public static string ImportFailureMessage(Exception error)
    {
        // Checks run in order: 404, then 401 or 403, then a non-blank JSON "message" cut to 700
        // characters, otherwise the numeric status, e.g. "500". A null body parses as "{}" and
        // invalid JSON falls through to the numeric status.
        if (error is ApiException api)
        {
            if (api.StatusCode == HttpStatusCode.NotFound)
                return UiText.Get("SqlImport_ApiMissing");
            if (api.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                return UiText.Get("SqlImport_Forbidden");
            try
            {
                using var document = JsonDocument.Parse(api.Content ?? "{}");
                if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("message", out var message) &&
                    message.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(message.GetString()))
                    return message.GetString()![..Math.Min(message.GetString()!.Length, 700)];
            }
            catch (JsonException) { }
            return UiText.Format("SqlImport_HttpFailed", (int)api.StatusCode);
        }
        // Errors that are not ApiException map by type: HttpRequestException means unreachable,
        // TaskCanceledException means timeout, and anything else means bad response.
        if (error is HttpRequestException) return UiText.Get("SqlImport_ApiUnreachable");
        if (error is TaskCanceledException) return UiText.Get("SqlImport_Timeout");
        return UiText.Get("SqlImport_BadResponse");
    }

    private async Task Run(Func<Task> action)
    {
        // A call made while another is running returns without running its action or reporting
        // anything.
        if (busy) return;
        busy = true;
        fields.IsEnabled = false;
        import.IsEnabled = false;
        progress.Visibility = Visibility.Visible;
        status.Foreground = new SolidColorBrush(Color.FromRgb(86, 96, 109));
        status.Text = UiText.Get("SqlImport_Reading");
        RefreshControls();
        try
        {
            await action();
        }
        catch (Exception error)
        {
            // Any failure also drops the preview, so a stale DataJson cannot be imported after an
            // error.
            ClearPreview();
            status.Foreground = new SolidColorBrush(Color.FromRgb(177, 50, 43));
            status.Text = ImportFailureMessage(error);
            status.ToolTip = status.Text;
        }
        finally
        {
            busy = false;
            // Import stays disabled here; only a successful read re-enables it inside its action.
            fields.IsEnabled = true;
            progress.Visibility = Visibility.Collapsed;
            RefreshControls();
        }
    }
}
