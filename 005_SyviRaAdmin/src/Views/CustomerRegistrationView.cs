/*
 * Builds, in code, a WPF form that takes an administrator through customer registration: entering
 * connection details, listing databases, saving the connection, picking a source object, mapping
 * its columns to settings fields, then saving or testing the settings through ISyviRaApi. Every
 * button runs its work through Run, which lets only one operation run at a time, disables the
 * control meanwhile, updates the connection badge and shows the status key recorded by SetStatus
 * in a message box. The loaded, configured and dirty flags decide in UpdateActions which buttons
 * are enabled. The suppress flag mutes change handlers while the code itself fills combo boxes.
 * Settings are fetched on the first successful Loaded and kept in the settings field, which the
 * mapping combos read and write by property name through reflection.
 */
namespace SyviRa.Admin.Views;

using System.Net;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;
using Refit;

public sealed class CustomerRegistrationView : UserControl
{
    /// <summary>
    /// Drives only the badge text and colours set in SetConnectionState.
    /// </summary>
    private enum ConnectionState
    {
        Disconnected = 0,
        Checking = 1,
        Connected = 2
    }

    private readonly ISyviRaApi api;
    private readonly TextBox server = new();
    private readonly TextBox user = new();
    private readonly TextBox taxId = new();
    private readonly ComboBox database = new();
    private readonly PasswordBox password = new();
    private readonly CheckBox windowsAuth = new();
    private readonly CheckBox trustCertificate = new();
    private readonly CheckBox enabled = new();
    private readonly ComboBox groups = new() { DisplayMemberPath = nameof(UserGroupListItemDto.Name), SelectedValuePath = nameof(UserGroupListItemDto.Id) };
    private readonly ComboBox sources = new() { DisplayMemberPath = nameof(RegistrationDirectoryObject.Value), SelectedValuePath = nameof(RegistrationDirectoryObject.Value) };
    /// <summary>
    /// Keyed by CustomerRegistrationSettings property names, because ReadColumns and Execute look
    /// the properties up by these keys through reflection; a key that names no property makes
    /// GetProperty return null and the following member access throw.
    /// </summary>
    private readonly Dictionary<string, ComboBox> fields = [];
    /// <summary>
    /// Last status key recorded during an operation; Run clears it before the action and shows it
    /// afterwards only on success and only when asked to.
    /// </summary>
    private string? resultKey;
    private readonly TextBlock connectionState = new() { FontSize = 14, FontWeight = FontWeights.SemiBold };
    private readonly Border connectionBadge = new() { CornerRadius = new(14), Padding = new(14, 6, 14, 6), HorizontalAlignment = HorizontalAlignment.Left, Margin = new(0, 16, 0, 16) };
    private readonly StackPanel panel = new() { Margin = new(24), MaxWidth = 740, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button readObjects;
    private readonly Button readColumns;
    private readonly Button saveSettings;
    private readonly Button test;
    private readonly Button saveConnection;
    private CustomerRegistrationSettings settings = new();
    /// <summary>
    /// suppress is raised around programmatic ItemsSource and selection changes so the handlers
    /// below do not mark the connection dirty or reset the mappings.
    /// </summary>
    private bool loaded, busy, dirty, configured, suppress;

    public CustomerRegistrationView(ISyviRaApi api)
    {
        this.api = api;
        Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        TextBlock title = Label("title");
        title.FontSize = 28;
        title.FontWeight = FontWeights.SemiBold;
        title.Margin = new(0, 0, 0, 12);
        panel.Children.Add(title);

        TextBlock description = Label("description");
        description.Foreground = Brushes.DimGray;
        panel.Children.Add(description);

        connectionBadge.Child = connectionState;
        connectionBadge.SetResourceReference(ToolTipProperty, "CR_connectionStateHelp");
        panel.Children.Add(connectionBadge);
        SetConnectionState(ConnectionState.Disconnected);

        Heading("connectionStep");
        Add("server", server);
        Check("windowsAuth", windowsAuth);
        Add("user", user);
        Add("password", password);
        panel.Children.Add(Label("passwordHelp"));
        Check("trustCertificate", trustCertificate);
        panel.Children.Add(Label("connectionHelp"));
        // The connect button's reference is discarded because UpdateActions never enables or
        // disables it.
        _ = Action("connectServer", ReadDatabases);
        Add("database", database);
        saveConnection = Action("saveConnection", SaveConnection);

        Heading("sourceStep");
        readObjects = Action("readObjects", ReadObjects);
        Add("source", sources);
        readColumns = Action("readColumns", ReadColumns);

        Heading("mappingStep");
        foreach ((string setting, string label) in new[] { (nameof(CustomerRegistrationSettings.TaxIdColumn), "taxIdColumn"), (nameof(CustomerRegistrationSettings.NameColumn), "nameColumn"), (nameof(CustomerRegistrationSettings.NumberColumn), "numberColumn"), (nameof(CustomerRegistrationSettings.EmailColumn), "emailColumn") })
        {
            // Mapping combos stay disabled until ReadColumns gives them the columns of the chosen
            // source.
            ComboBox field = new() { DisplayMemberPath = nameof(RegistrationDirectoryColumn.Label), SelectedValuePath = nameof(RegistrationDirectoryColumn.Name), IsEnabled = false };
            fields.Add(setting, field);
            Add(label, field);
        }

        Heading("accessStep");
        Check("enable", enabled);
        Add("group", groups);
        saveSettings = Action("save", () => Execute(false));
        Add("testTaxIdLabel", taxId);
        test = Action("test", () => Execute(true));
        panel.Children.Add(Label("testHelp"));

        // Choosing a different source resets all four column mappings, because they belonged to
        // the previous source; selecting the same value keeps them. In both cases the column lists
        // are cleared, so columns must be read again.
        sources.SelectionChanged += (_, _) =>
        {
            if (suppress) return;
            if (sources.SelectedValue is string value && value != settings.View)
            {
                settings.View = value;
                settings.TaxIdColumn = settings.NameColumn = settings.NumberColumn = settings.EmailColumn = "";
            }
            ClearColumns();
            UpdateActions();
        };
        foreach (TextBox control in new[] { server, user }) control.TextChanged += (_, _) => ConnectionChanged();
        // Passes false so picking a database from the fetched list marks the connection dirty
        // without wiping that list.
        database.SelectionChanged += (_, _) => ConnectionChanged(false);
        password.PasswordChanged += (_, _) => ConnectionChanged();
        windowsAuth.Checked += (_, _) => ConnectionChanged();
        windowsAuth.Unchecked += (_, _) => ConnectionChanged();
        trustCertificate.Checked += (_, _) => ConnectionChanged();
        trustCertificate.Unchecked += (_, _) => ConnectionChanged();

        // Loaded can fire more than once. loaded is set only after every fetch succeeds, so a
        // failed load is retried on the next Loaded, and Run reports it as loadErrorDesktop
        // because loaded is still false. showResult is not passed, so a successful load shows no
        // message.
        Loaded += async (_, _) =>
        {
            if (!loaded)
            {
                await Run(async () =>
                {
                    CustomerRegistrationSettingsResponse response = await api.GetCustomerRegistrationAsync();
                    RegistrationConnection connection = await api.GetRegistrationConnectionAsync();
                    SyviRaApiResponse<List<UserGroupListItemDto>> groupsResponse = await api.GetUserGroupsAsync();
                    suppress = true;
                    try
                    {
                        server.Text = connection.Server;
                        // Seeds the list with just the saved database name so it can be selected
                        // without querying the server.
                        database.ItemsSource = string.IsNullOrEmpty(connection.Database) ? Array.Empty<string>() : new[] { connection.Database };
                        database.SelectedItem = connection.Database;
                        user.Text = connection.User;
                        windowsAuth.IsChecked = connection.IntegratedSecurity;
                        trustCertificate.IsChecked = connection.TrustServerCertificate;
                        settings = response.Settings;
                        configured = response.ConnectionConfigured;
                        enabled.IsChecked = settings.Enabled;
                        groups.ItemsSource = groupsResponse.Data;
                        groups.SelectedValue = settings.CustomerGroupId;
                        loaded = true;
                        dirty = false;
                    }
                    finally { suppress = false; }
                    SetStatus(configured ? "savedConnectionDesktop" : "setup");
                });
            }
        };
        UpdateActions();
    }

    /// <summary>
    /// Called for every edit to the connection inputs. It resets the badge, marks the form dirty
    /// and drops the source and column lists, so nothing can be read against a connection that
    /// differs from the saved one. With suppress set it only refreshes the buttons.
    /// </summary>
    private void ConnectionChanged(bool clearDatabases = true)
    {
        if (!suppress)
        {
            SetConnectionState(ConnectionState.Disconnected);
            if (clearDatabases)
            {
                suppress = true;
                try { database.ItemsSource = null; }
                finally { suppress = false; }
            }
            dirty = true;
            sources.ItemsSource = null;
            ClearColumns();
            SetStatus("connectionDraft");
        }
        UpdateActions();
    }

    private void UpdateActions()
    {
        // Reading objects and saving settings require a saved connection with no unsaved edits.
        // Saving the connection only requires a database picked from the list. The user and
        // password inputs are disabled when Windows authentication is checked, and a null check
        // state counts as unchecked.
        readObjects.IsEnabled = loaded && configured && !dirty;
        saveConnection.IsEnabled = loaded && database.SelectedItem is string;
        readColumns.IsEnabled = loaded && !dirty && sources.SelectedValue is string;
        saveSettings.IsEnabled = loaded && configured && !dirty;
        test.IsEnabled = loaded && configured && !dirty && !string.IsNullOrEmpty(settings.View);
        user.IsEnabled = password.IsEnabled = !(windowsAuth.IsChecked ?? false);
    }

    private void ClearColumns()
    {
        foreach (ComboBox field in fields.Values)
        {
            field.ItemsSource = null;
            field.IsEnabled = false;
        }
    }

    /// <summary>
    /// Sends the form's connection, reloads the settings from the server, then reads the objects
    /// again. Because ReadObjects records its own status last, the message shown after saving is
    /// the objects result, not result.Code.
    /// </summary>
    private async Task SaveConnection()
    {
        RegistrationMessage result = await api.SaveRegistrationConnectionAsync(new()
        {
            Server = server.Text,
            Database = database.SelectedItem as string ?? "",
            User = user.Text,
            Password = password.Password,
            IntegratedSecurity = windowsAuth.IsChecked ?? false,
            TrustServerCertificate = trustCertificate.IsChecked ?? false
        });
        CustomerRegistrationSettingsResponse response = await api.GetCustomerRegistrationAsync();
        settings = response.Settings;
        enabled.IsChecked = settings.Enabled;
        suppress = true;
        try
        {
            sources.ItemsSource = null;
            ClearColumns();
        }
        finally { suppress = false; }
        // Reached only when both calls succeed, since any exception propagates to Run; the form is
        // then treated as matching the saved connection.
        configured = true;
        dirty = false;
        SetStatus(result.Code);
        await ReadObjects();
    }

    /// <summary>
    /// Lists the server's databases using the unsaved credentials on the form, so it works before
    /// any connection has been saved.
    /// </summary>
    private async Task ReadDatabases()
    {
        List<string> databases = await api.GetRegistrationDatabasesAsync(new()
        {
            Server = server.Text,
            User = user.Text,
            Password = password.Password,
            IntegratedSecurity = windowsAuth.IsChecked ?? false,
            TrustServerCertificate = trustCertificate.IsChecked ?? false
        });
        string? current = database.SelectedItem as string;
        suppress = true;
        try
        {
            database.ItemsSource = databases;
            // Keeps the current pick only if it is still listed. For example, if Sales was
            // selected and the list now holds only Archive, the selection becomes null and saving
            // the connection is disabled.
            database.SelectedItem = databases.Contains(current ?? "") ? current : null;
        }
        finally { suppress = false; }
        SetStatus(databases.Count == 0 ? "empty_databases" : "databases_loaded");
    }

    private async Task ReadObjects()
    {
        List<RegistrationDirectoryObject> objects = await api.GetRegistrationObjectsAsync();
        suppress = true;
        try
        {
            sources.ItemsSource = objects;
            // Preselects the saved view under suppress, so the source handler does not reset the
            // saved column mappings.
            sources.SelectedValue = settings.View;
            ClearColumns();
        }
        finally { suppress = false; }
        SetStatus(objects.Count == 0 ? "empty_objects" : "objects_loaded");
    }

    private async Task ReadColumns()
    {
        List<RegistrationDirectoryColumn> columns = await api.GetRegistrationColumnsAsync(new(settings.View));
        foreach (var field in fields)
        {
            field.Value.ItemsSource = columns;
            // Preselects each combo with the value of the settings property named by its key.
            field.Value.SelectedValue = typeof(CustomerRegistrationSettings).GetProperty(field.Key)!.GetValue(settings);
            field.Value.IsEnabled = true;
        }
        SetStatus("columns_loaded");
    }

    /// <summary>
    /// Copies the form into settings and either tests a lookup for the entered tax ID or saves.
    /// Only combos whose columns were loaded overwrite their property, so if columns were never
    /// read the saved mappings are sent unchanged.
    /// </summary>
    private async Task Execute(bool lookup)
    {
        settings.Enabled = enabled.IsChecked ?? false;
        // Any selection that is not a Guid, including none, becomes Guid.Empty.
        settings.CustomerGroupId = groups.SelectedValue is Guid id ? id : Guid.Empty;
        foreach (var field in fields)
            if (field.Value.ItemsSource != null)
                typeof(CustomerRegistrationSettings).GetProperty(field.Key)!.SetValue(settings, field.Value.SelectedValue as string ?? "");
        RegistrationMessage result = lookup
            ? await api.TestCustomerRegistrationAsync(new(settings, taxId.Text))
            : await api.SaveCustomerRegistrationAsync(settings);
        SetStatus(result.Code);
    }

    /// <summary>
    /// Returns at once if another operation is still running, so double clicks and overlapping
    /// actions are ignored.
    /// </summary>
    private async Task Run(Func<Task> action, bool connectionCheck = false, bool showResult = false)
    {
        if (busy) return;
        busy = true;
        IsEnabled = false;
        if (connectionCheck) SetConnectionState(ConnectionState.Checking);
        resultKey = null;
        try
        {
            await action();
            if (connectionCheck) SetConnectionState(ConnectionState.Connected);
            if (showResult && resultKey != null) ShowResult(resultKey, false);
        }
        catch (ApiException exception)
        {
            if (connectionCheck) SetConnectionState(ConnectionState.Disconnected);
            // A 404 response maps to api_update_required and any other status to operationError. A
            // JSON body with a code field replaces the key only when a CR_ resource exists for
            // that code: for {"code":"x"} and a CR_x resource the key becomes x.
            string key = exception.StatusCode == HttpStatusCode.NotFound ? "api_update_required" : "operationError";
            try
            {
                using JsonDocument error = JsonDocument.Parse(exception.Content ?? "{}");
                if (error.RootElement.TryGetProperty("code", out JsonElement code) && code.GetString() is { } value && TryFindResource("CR_" + value) is string) key = value;
            }
            catch (JsonException) { }
            SetStatus(key);
            ShowResult(key, true);
        }
        catch
        {
            if (connectionCheck) SetConnectionState(ConnectionState.Disconnected);
            ShowResult(loaded ? "operationError" : "loadErrorDesktop", true);
        }
        finally
        {
            // Always re-enables the control and recomputes the buttons, whether the action
            // succeeded or failed.
            busy = false;
            IsEnabled = true;
            UpdateActions();
        }
    }

    /// <summary>
    /// Only records the key; Run decides whether and when it is shown.
    /// </summary>
    private void SetStatus(string key)
    {
        resultKey = key;
    }

    /// <summary>
    /// Looks up the CR_ resource for the key and falls back to the raw key when it is missing. The
    /// box is owned by the hosting window when the control is attached to one.
    /// </summary>
    private void ShowResult(string key, bool error)
    {
        string text = TryFindResource("CR_" + key) as string ?? key;
        string headline = TryFindResource("CR_title") as string ?? "Customer Registration";
        MessageBoxImage image = error ? MessageBoxImage.Error : MessageBoxImage.Information;
        if (Window.GetWindow(this) is Window window) MessageBox.Show(window, text, headline, MessageBoxButton.OK, image);
        else MessageBox.Show(text, headline, MessageBoxButton.OK, image);
    }

    /// <summary>
    /// Picks the text resource key and fresh foreground and background brushes for the state;
    /// Checking and Disconnected each get their own pair.
    /// </summary>
    private void SetConnectionState(ConnectionState state)
    {
        string key = state == ConnectionState.Connected ? "connected" : state == ConnectionState.Checking ? "connecting" : "disconnected";
        connectionState.SetResourceReference(TextBlock.TextProperty, "CR_" + key);
        connectionState.Foreground = new SolidColorBrush(state == ConnectionState.Connected ? Color.FromRgb(22, 101, 52) : state == ConnectionState.Checking ? Color.FromRgb(146, 64, 14) : Color.FromRgb(153, 27, 27));
        connectionBadge.Background = new SolidColorBrush(state == ConnectionState.Connected ? Color.FromRgb(220, 252, 231) : state == ConnectionState.Checking ? Color.FromRgb(254, 243, 199) : Color.FromRgb(254, 226, 226));
    }

    /// <summary>
    /// Uses a resource reference rather than a fixed string, so the text follows changes to the CR_
    /// resources at runtime.
    /// </summary>
    private static TextBlock Label(string key)
    {
        TextBlock label = new() { TextWrapping = TextWrapping.Wrap, FontSize = 14, LineHeight = 22 };
        label.SetResourceReference(TextBlock.TextProperty, "CR_" + key);
        return label;
    }

    private void Heading(string key)
    {
        TextBlock label = Label(key);
        label.FontSize = 18;
        label.Margin = new(0, 24, 0, 8);
        panel.Children.Add(label);
    }

    /// <summary>
    /// Puts a caption above the control and gives every input the same minimum size and padding.
    /// </summary>
    private void Add(string key, Control control)
    {
        TextBlock label = Label(key);
        label.Margin = new(0, 16, 0, 6);
        panel.Children.Add(label);
        control.MinWidth = 450;
        control.MinHeight = 32;
        control.Padding = new(6, 4, 6, 4);
        panel.Children.Add(control);
    }

    private void Check(string key, CheckBox control)
    {
        control.Content = Label(key);
        control.Margin = new(0, 16, 0, 8);
        panel.Children.Add(control);
    }

    /// <summary>
    /// Every button's click goes through Run with showResult set. Connection-related keys also
    /// drive the badge: clicking readObjects shows Checking, then Connected on success or
    /// Disconnected on failure. The save button is excluded, so saving settings leaves the badge as
    /// it was.
    /// </summary>
    private Button Action(string key, Func<Task> action)
    {
        Button button = new() { Margin = new(0,16,0,12), MinHeight = 36, Padding = new(14,8,14,8), FontSize = 14 };
        button.SetResourceReference(ContentProperty, "CR_" + key);
        bool checksConnection = key is "connectServer" or "saveConnection" or "readObjects" or "readColumns" or "test";
        button.Click += async (_, _) => await Run(action, checksConnection, true);
        panel.Children.Add(button);
        return button;
    }
}
