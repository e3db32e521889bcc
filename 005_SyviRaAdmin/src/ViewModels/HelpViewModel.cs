/*
 * Drives a help page that shows fixed local service addresses, the app version, the signed-in user
 * and the live API status. It also offers commands that navigate inside the app or open browser
 * pages. The status is read once in the constructor and read again on every StatusChanged event
 * from the status service. The private methods marked RelayCommand become bindable commands, and a
 * failed launch is reported in a warning box.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Services;
using System.Diagnostics;
using System.Windows;

namespace SyviRa.Admin.ViewModels;

public partial class HelpViewModel : ObservableObject
{
    private readonly IAuthService _auth;
    private readonly IApiStatusService _apiStatus;
    private readonly Action<string> _navigate;

    public string ApiUrl { get; } = "http://localhost:5140";
    public string PortalUrl { get; } = "http://localhost:5140";
    public string AppVersion { get; }
        = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "—";

    /// <summary>
    /// The toolkit generates public notifying properties (ConnectedUser, IsApiOnline,
    /// ApiStatusText) from these fields.
    /// </summary>
    [ObservableProperty] private string connectedUser = "—";
    [ObservableProperty] private bool isApiOnline;
    [ObservableProperty] private string apiStatusText = "Checking…";

    public HelpViewModel(IAuthService auth, IApiStatusService apiStatus, Action<string> navigate)
    {
        _auth = auth;
        _apiStatus = apiStatus;
        _navigate = navigate;
        ConnectedUser = auth.Username ?? "—";
        RefreshApiStatus();
        // The refresh is routed through the application dispatcher, so the bound properties are
        // updated on the UI thread whichever thread raises the event.
        _apiStatus.StatusChanged += (_, _) => Application.Current.Dispatcher.Invoke(RefreshApiStatus);
    }

    private void RefreshApiStatus()
    {
        IsApiOnline = _apiStatus.IsApiOnline;
        ApiStatusText = _apiStatus.IsApiOnline ? "Online" : "Offline";
    }

    /// <summary>
    /// Hands the node name to the callback supplied by the page's owner.
    /// </summary>
    [RelayCommand]
    private void NavigateTo(string nodeName) => _navigate(nodeName);

    [RelayCommand]
    private void OpenPortal()
    {
        // UseShellExecute lets the operating system open the URL in the default browser instead of
        // treating it as an executable file.
        try { Process.Start(new ProcessStartInfo { FileName = PortalUrl, UseShellExecute = true }); }
        catch (Exception ex) { ShowError($"Cannot open portal: {ex.Message}"); }
    }

    [RelayCommand]
    private void OpenSwagger()
    {
        try { Process.Start(new ProcessStartInfo { FileName = $"{ApiUrl}/swagger", UseShellExecute = true }); }
        catch (Exception ex) { ShowError($"Cannot open Swagger: {ex.Message}"); }
    }

    [RelayCommand]
    private void OpenManual()
    {
        try { Process.Start(new ProcessStartInfo { FileName = $"{PortalUrl}/home", UseShellExecute = true }); }
        catch (Exception ex) { ShowError($"Cannot open manual: {ex.Message}"); }
    }

    /// <summary>
    /// Static because it uses no instance state. It is shared by all three launch commands.
    /// </summary>
    private static void ShowError(string msg)
        => MessageBox.Show(msg, "Help", MessageBoxButton.OK, MessageBoxImage.Warning);
}
