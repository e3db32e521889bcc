/*
 * Drives the login form: the toolkit's source generators turn the annotated fields into bindable
 * properties and a LoginCommand, whose enabled state is rechecked whenever Username, Password or
 * IsLoggingIn changes. LoadSavedCredentialsAsync fills the form from credential storage only when
 * a remembered user was saved. LoginAsync asks the auth service to check the credentials. On
 * success it hands them to storage with the RememberMe flag and raises LoginSuccessful. A
 * rejection or an exception sets ErrorMessage and HasError instead, and each step is appended to a
 * log file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly IAuthService _authService;
    private readonly ICredentialStorageService _credentialStorage;

    /// <summary>
    /// Static, so every instance appends to the same file in the user's temp directory.
    /// </summary>
    private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "syvira-admin-startup.log");

    /// <summary>
    /// Each change makes the command re-query CanLogin, so the button enables or disables as the
    /// user types.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string username = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string password = string.Empty;

    [ObservableProperty]
    private string errorMessage = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private bool isLoggingIn;

    [ObservableProperty]
    private bool hasError;

    [ObservableProperty]
    private bool rememberMe;

    public LoginViewModel(IAuthService authService, ICredentialStorageService credentialStorage)
    {
        _authService = authService;
        _credentialStorage = credentialStorage;
        AppendLog("LoginViewModel constructor");
    }

    /// <summary>
    /// Write failures are swallowed, so logging never interrupts the login flow; each line starts
    /// with a round-trip ("O") timestamp.
    /// </summary>
    private static void AppendLog(string message)
    {
        try { File.AppendAllText(LogPath, $"[{DateTime.Now:O}] {message}\n"); }
        catch { }
    }

    public async Task LoadSavedCredentialsAsync()
    {
        try
        {
            var (savedUser, savedPass, savedRemember) = await _credentialStorage.LoadCredentialsAsync();
            AppendLog($"LoadSavedCredentialsAsync - hasUser={!string.IsNullOrEmpty(savedUser)}, remember={savedRemember}");
            // Both conditions must hold; saved values ("", "x", true) leave the fields untouched,
            // and a null saved password becomes empty so the bound text stays non-null.
            if (savedRemember && !string.IsNullOrEmpty(savedUser))
            {
                Username = savedUser;
                Password = savedPass ?? string.Empty;
                RememberMe = savedRemember;
            }
        }
        catch (Exception ex)
        {
            // Storage errors are only logged, so the form simply starts empty.
            AppendLog("LoadSavedCredentialsAsync exception: " + ex.Message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task LoginAsync()
    {
        AppendLog($"LoginAsync called - Username: {Username}");
        // Clears the previous attempt's error before trying again.
        HasError = false;
        ErrorMessage = string.Empty;
        // CanLogin now returns false, which disables the command while the await is pending and
        // blocks a second concurrent attempt.
        IsLoggingIn = true;

        try
        {
            AppendLog("Calling AuthService.LoginAsync...");
            var success = await _authService.LoginAsync(Username, Password);
            AppendLog($"LoginAsync result: {success}");

            if (success)
            {
                AppendLog("Login successful, saving credentials...");
                // Storage finishes before subscribers are notified.
                await _credentialStorage.SaveCredentialsAsync(Username, Password, RememberMe);
                AppendLog("Invoking LoginSuccessful event...");
                LoginSuccessful?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                AppendLog("Login failed - invalid credentials");
                HasError = true;
                ErrorMessage = "Invalid email or password. Use: admin@company.example";
            }
        }
        catch (Exception ex)
        {
            // This also catches a failing SaveCredentialsAsync, which is then shown as a failed
            // login even though authentication succeeded.
            AppendLog("LoginAsync exception: " + ex.Message);
            HasError = true;
            ErrorMessage = $"Login failed: {ex.Message}";
        }
        finally
        {
            // Runs after success, rejection or exception alike, so the command becomes available
            // again.
            IsLoggingIn = false;
            AppendLog("LoginAsync completed");
        }
    }

    private bool CanLogin()
    {
        // All three must hold; a password of only spaces keeps the button disabled.
        return !string.IsNullOrWhiteSpace(Username) &&
               !string.IsNullOrWhiteSpace(Password) &&
               !IsLoggingIn;
    }

    public event EventHandler? LoginSuccessful;
}
