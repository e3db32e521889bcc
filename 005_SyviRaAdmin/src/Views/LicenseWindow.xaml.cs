/*
 * Shows the licence status from the API and activates a typed key. Every label is chosen between
 * Spanish and English by the flag given at construction. The status is read once the window has
 * loaded. After an activation, the verdict in the reply is shown, or the status is read again when
 * the reply has none.
 */
using System.Windows;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.Views;

/// <summary>
/// Shows the licence verdict of the API and sends a licence key to activate; the API decides
/// both.
/// </summary>
public partial class LicenseWindow : Window
{
    private readonly ISyviRaApi _api;
    private readonly bool _spanish;

    public LicenseWindow(ISyviRaApi api, bool spanish)
    {
        InitializeComponent();
        _api = api;
        _spanish = spanish;
        Title = Text("Licencia", "Licence");
        KeyLabel.Text = Text("Clave de licencia", "Licence key");
        CloseButton.Content = Text("Cerrar", "Close");
        ActivateButton.Content = Text("Activar", "Activate");
        Loaded += async (_, _) => await RefreshStatusAsync();
    }

    /// <summary>
    /// Picks the Spanish or the English text by the constructor flag.
    /// </summary>
    private string Text(string es, string en) => _spanish ? es : en;

    private async Task RefreshStatusAsync()
    {
        try
        {
            ShowStatus(await _api.GetLicenseStatusAsync());
        }
        catch (Exception ex)
        {
            StatusText.Text = Text("No se pudo leer la licencia: ", "The licence could not be read: ") + (ApiErrorMessage.From(ex) ?? ex.Message);
        }
    }

    private void ShowStatus(LicenseStatus status)
    {
        var state = status.Allowed ? Text("Licencia activa", "Licence active") : Text("Sin licencia activa", "No active licence");
        // UntilUtc is shown in local time as a short date; with no date the suffix is empty.
        var until = status.UntilUtc is { } date ? Text(" hasta ", " until ") + date.ToLocalTime().ToString("d") : string.Empty;
        // The reason, when not blank, goes on a second line under the state and mode.
        StatusText.Text = $"{state} ({status.Mode}){until}" + (string.IsNullOrWhiteSpace(status.Reason) ? string.Empty : "\n" + status.Reason);
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(KeyBox.Text)) return;
        // Disabled while the request runs, so one key is not sent twice; the finally block enables
        // it again.
        ActivateButton.IsEnabled = false;
        try
        {
            var result = await _api.ActivateLicenseAsync(new ActivateLicenseRequest(KeyBox.Text.Trim()));
            // A failed activation shows the API's error text, or a fixed message when the reply
            // has none.
            ResultText.Text = result.Success ? Text("Licencia activada.", "Licence activated.") : result.Error ?? Text("No se activó.", "Not activated.");
            if (result.Verdict is not null) ShowStatus(result.Verdict);
            else await RefreshStatusAsync();
        }
        catch (Exception ex)
        {
            ResultText.Text = ApiErrorMessage.From(ex) ?? ex.Message;
        }
        finally
        {
            ActivateButton.IsEnabled = true;
        }
    }
}
