/*
 * Edits the portal server settings, opens the web source folder in a chosen editor and exports the
 * installed portal as a ZIP. Load must run first, because it replaces the settings object that the
 * other commands change and save. SaveServer checks the address, encrypts a newly typed password
 * for the current Windows user and saves. OpenWebSource saves the editor choice before starting
 * the editor. ExportPortal packs the web folder the API reports.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Services;
using SyviRa.Admin.Views;

namespace SyviRa.Admin.ViewModels;

/// <summary>
/// The Web Portal page: the server the uploads and web synchronization go to (address, user and a
/// password kept encrypted for the Windows user), the web source opened in a code editor, and the
/// portable ZIP of the installed portal.
/// </summary>
public partial class WebPortalViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly ISyviRaApi _api;
    /// <summary>
    /// The save commands write this whole object back, so settings not shown on this page keep
    /// their loaded values.
    /// </summary>
    private AdminSettings _settings = new();

    [ObservableProperty]
    private string _serverUrl = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    /// <summary>
    /// A new password; left empty, the saved one is kept.
    /// </summary>
    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private bool _hasSavedPassword;

    [ObservableProperty]
    private string _webSourcePath = string.Empty;

    [ObservableProperty]
    private string? _statusMessage;

    public WebPortalViewModel(ISettingsService settingsService, ISyviRaApi api)
    {
        _settingsService = settingsService;
        _api = api;
    }

    [RelayCommand]
    private async Task Load()
    {
        _settings = await _settingsService.LoadAsync();
        ServerUrl = _settings.PortalDeploymentUrl;
        Email = _settings.PortalDeploymentEmail;
        WebSourcePath = _settings.WebSourcePath;
        // The page learns only whether an encrypted password exists; the password itself is never
        // read back. Password is emptied, so an empty box means the saved password is kept.
        HasSavedPassword = !string.IsNullOrEmpty(_settings.PortalDeploymentPasswordProtected);
        Password = string.Empty;
    }

    [RelayCommand]
    private async Task SaveServer()
    {
        // The typed address must parse as a server, and the parsed form is what gets stored.
        if (!RemoteServerSettings.TryParseServer(ServerUrl, out var server))
        {
            StatusMessage = "La dirección del servidor debe ser http(s)://servidor[:puerto] sin ruta.";
            return;
        }

        _settings.PortalDeploymentUrl = server!.ToString();
        _settings.PortalDeploymentEmail = Email.Trim();
        _settings.WebSourcePath = WebSourcePath.Trim();
        // An empty box leaves the stored encrypted password untouched.
        if (Password.Length > 0)
        {
            // The UTF-8 bytes are protected with DPAPI under CurrentUser scope and no extra
            // entropy, then stored as Base64. Only the same Windows user can unprotect them.
            _settings.PortalDeploymentPasswordProtected = Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser));
        }

        try
        {
            await _settingsService.SaveAsync(_settings);
            // Cleared only after a successful save, so a failed save keeps the typed password in
            // the box.
            Password = string.Empty;
            HasSavedPassword = !string.IsNullOrEmpty(_settings.PortalDeploymentPasswordProtected);
            // A null from RemoteServerSettings.From is reported as a missing user or password.
            StatusMessage = RemoteServerSettings.From(_settings) is null
                ? "Guardado. Faltan el usuario o la contraseña del servidor."
                : "Servidor guardado.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"No se pudo guardar: {ex.Message}";
        }
    }

    /// <summary>
    /// Opens the web source folder in an installed code editor, chosen in the editor picker; the
    /// choice is remembered when asked.
    /// </summary>
    [RelayCommand]
    private async Task OpenWebSource()
    {
        // Checks the path as typed on the page, not the saved one.
        if (string.IsNullOrWhiteSpace(WebSourcePath) || !Directory.Exists(WebSourcePath))
        {
            StatusMessage = "Indica una carpeta de código web que exista.";
            return;
        }

        var picker = new EditorPickerDialog(EditorDetector.Detect(), WebSourcePath, _settings.EditorPath)
        {
            Owner = Application.Current.MainWindow
        };
        if (picker.ShowDialog() != true || picker.SelectedEditor is null) return;

        // Choosing not to remember clears any editor saved earlier.
        _settings.EditorPath = picker.RememberEditor ? picker.SelectedEditor.ExecutablePath : string.Empty;
        // The typed source path is saved here too, without needing SaveServer.
        _settings.WebSourcePath = WebSourcePath.Trim();
        try
        {
            await _settingsService.SaveAsync(_settings);
            // The folder goes as a single ArgumentList entry, so a path with spaces needs no
            // quoting.
            Process.Start(new ProcessStartInfo(picker.SelectedEditor.ExecutablePath) { ArgumentList = { WebSourcePath } });
        }
        catch (Exception ex)
        {
            StatusMessage = $"No se pudo abrir el editor: {ex.Message}";
        }
    }

    /// <summary>
    /// Writes the installed web folder (the API's web path) to a portable ZIP.
    /// </summary>
    [RelayCommand]
    private async Task ExportPortal()
    {
        try
        {
            var storage = await _api.GetStorageConfigAsync();
            // A blank web path stops the export before any file dialog opens.
            if (string.IsNullOrWhiteSpace(storage.WebPath))
            {
                StatusMessage = "La API no tiene carpeta web configurada.";
                return;
            }

            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "ZIP (*.zip)|*.zip", FileName = "portal.zip" };
            if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;
            // A file already at the chosen path is deleted before the package is written there.
            if (File.Exists(dialog.FileName)) File.Delete(dialog.FileName);
            PortalPackage.Create(storage.WebPath, dialog.FileName);
            StatusMessage = "Portal exportado en " + dialog.FileName;
        }
        catch (Exception ex)
        {
            StatusMessage = $"No se pudo exportar el portal: {ex.Message}";
        }
    }
}
