/*
 * Drives the admin application's startup as a fixed sequence: splash screen, then the generic host
 * with its HTTP clients, services, view models and windows, then a modal login, then API status
 * monitoring and the main window. Each step appends a timestamped line to a startup log in the
 * temp folder. Unhandled exceptions from the AppDomain and the dispatcher are written to the same
 * log as fatal entries. If the splash or the login returns anything but true, the application
 * shuts down before the next step. On exit the host is stopped and disposed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Refit;
using System.Diagnostics;
using System.Net.Http;
using SyviRa.Admin.Services;
using SyviRa.Admin.ViewModels;
using SyviRa.Admin.Views;

namespace SyviRa.Admin;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Shared by AppendLog and LogFatal; OnStartup truncates it first, so each launch starts a
    /// fresh log.
    /// </summary>
    private static readonly string StartupLogPath = Path.Combine(Path.GetTempPath(), "syvira-admin-startup.log");

    /// <summary>
    /// Null until the splash succeeds and the host is built, which is why OnExit checks for null
    /// when shutdown happens earlier.
    /// </summary>
    public IHost? AppHost { get; private set; }

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        // WriteAllText overwrites any log left by a previous run; every later write appends.
        File.WriteAllText(StartupLogPath, $"[{DateTime.Now:O}] OnStartup begin\n");
        AppendLog("[nxc-forge] ValroDor genesis 2026 — NXC-FORGE-7B3F2A1E-9C4D-4862-B051-4F1D8E0AC73C");
        LanguageService.Initialize();
        // Handlers are attached before the splash, host and login steps run, so failures in any of
        // them still reach the log.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            LogFatal("AppDomain.UnhandledException", args.ExceptionObject as Exception);
        DispatcherUnhandledException += (_, args) =>
        {
            LogFatal("Dispatcher.UnhandledException", args.Exception);
            // Marking dispatcher exceptions handled keeps the application running after they are
            // logged.
            args.Handled = true;
        };

        try
        {
            // Keep the process alive while MainWindow is resolved
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            // Show splash screen - this will show LoginWindow when done
            AppendLog("Showing splash screen...");
            var splashResult = SplashScreen.Show();
            // A null result, meaning the window closed without setting a result, is treated like
            // false.
            if (splashResult != true)
            {
                // Username wasn't initialized or user cancelled
                AppendLog("Splash screen cancelled. Exiting.");
                Shutdown();
                return;
            }

            // Build host and register services
            AppendLog("Building host...");
            // Both named clients and both Refit clients point at the same local base address; only
            // the package client gets a longer timeout.
            AppHost = Host.CreateDefaultBuilder()
                .ConfigureServices((_, services) =>
                {
                    // Auth services (before API clients that interceptor depends on)
                    services.AddSingleton<ITokenProvider, TokenProvider>();

                    // Auth interceptor
                    services.AddTransient<AuthHttpMessageHandler>();

                    // Named HttpClients
                    services.AddHttpClient("SyviRaApi", client =>
                    {
                        client.BaseAddress = new Uri("http://localhost:5140");
                        client.Timeout = TimeSpan.FromSeconds(30);
                    });

                    // A second named client with the same settings, kept apart from "SyviRaApi"
                    // only by its name; neither named client gets AuthHttpMessageHandler here.
                    services.AddHttpClient("SyviRaApiRefresh", client =>
                    {
                        client.BaseAddress = new Uri("http://localhost:5140");
                        client.Timeout = TimeSpan.FromSeconds(30);
                    });

                    // API clients with auth interceptor (uses ITokenProvider)
                    services.AddRefitClient<IProjectPackagesApi>()
                        .ConfigureHttpClient(client =>
                        {
                            client.BaseAddress = new Uri("http://localhost:5140");
                            client.Timeout = TimeSpan.FromMinutes(10); // package download can be streamed; allow enough time
                        })
                        .AddHttpMessageHandler<AuthHttpMessageHandler>();

                    services.AddRefitClient<ISyviRaApi>()
                        .ConfigureHttpClient(client =>
                        {
                            client.BaseAddress = new Uri("http://localhost:5140");
                            client.Timeout = TimeSpan.FromSeconds(30);
                        })
                        .AddHttpMessageHandler<AuthHttpMessageHandler>();

                    // Services
                    services.AddSingleton<IAuthService, AuthService>();
                    // Singletons live as long as the host, so state such as IAuthService.Username
                    // set during login is what the main window reads afterwards.
                    services.AddSingleton<IApiStatusService, ApiStatusService>();
                    services.AddSingleton<ICredentialStorageService, CredentialStorageService>();
                    services.AddSingleton<ISettingsService, SettingsService>();
                    services.AddSingleton<INavigationService, NavigationService>();
                    services.AddSingleton<ICurrentWorkspaceService, CurrentWorkspaceService>();

                    // Login Window
                    services.AddTransient<LoginViewModel>();

                    // App ViewModels (within MainWindow)
                    services.AddTransient<SecuritySettingsViewModel>();
                    // Transient registrations create a new view model on every resolution, so no
                    // state carries over between requests for the same type.
                    services.AddTransient<LookupTablesViewModel>();
                    services.AddTransient<AutopilotSettingsViewModel>();
                    services.AddTransient<PublishedAppsViewModel>();
                    services.AddTransient<ModelInstanceExplorerViewModel>();
                    services.AddTransient<JobsViewModel>();
                    services.AddTransient<DocumentTemplatesViewModel>();
                    services.AddTransient<WebPortalViewModel>();
                    services.AddTransient<ProjectEditorViewModel>();
                    services.AddTransient<NewWorkspaceDialogViewModel>();
                    services.AddTransient<OpenWorkspaceDialogViewModel>();
                    services.AddTransient<OpenProjectDialogViewModel>();
                    services.AddTransient<ModelRulesViewModel>();
                    services.AddTransient<ModelFeaturesViewModel>();
                    services.AddTransient<ModelCustomPropertiesViewModel>();
                    services.AddTransient<VariablesViewModel>();
                    services.AddTransient<DimensionRulesViewModel>();

                    // Views
                    services.AddTransient<LoginWindow>();
                    services.AddSingleton<MainWindow>(); // singleton: only one instance needed
                    services.AddSingleton<MainWindowViewModel>(); // singleton: shared instance used by window DataContext and menu commands
                })
                .Build();

            AppendLog("Starting host...");
            // Started before any window is resolved from the container.
            AppHost.Start();

            // Show LoginWindow but wait for result
            AppendLog("Showing login window...");
            var login = AppHost.Services.GetRequiredService<LoginWindow>();

            AppendLog("Calling ShowDialog()...");
            // ShowDialog blocks here until the login window closes; its DialogResult decides
            // whether startup continues.
            var loginResult = login.ShowDialog();
            AppendLog($"Login dialog closed with result: {loginResult}");

            if (loginResult != true)
            {
                // User cancelled or failed to login
                AppendLog("Login cancelled or failed. Exiting.");
                Shutdown();
                return;
            }

            // Login successful - start monitoring and show MainWindow.
            AppendLog("Login successful. Starting API monitoring...");
            var apiStatusService = AppHost.Services.GetRequiredService<IApiStatusService>();
            // Monitoring begins only after a successful login.
            apiStatusService.StartMonitoring();

            AppendLog("Resolving MainWindow...");
            var window = AppHost.Services.GetRequiredService<MainWindow>();

            AppendLog("Resolving MainWindowViewModel...");
            var viewModel = AppHost.Services.GetRequiredService<MainWindowViewModel>();
            // The window is resolved without a DataContext; it is assigned here, before the window
            // is shown.
            window.DataContext = viewModel;

            // Set current user
            var auth = AppHost.Services.GetRequiredService<IAuthService>();
            // Falls back to "Unknown" when the auth service has no username.
            viewModel.CurrentUser = auth.Username ?? "Unknown";

            // Update API status display
            apiStatusService.StatusChanged += (_, _) =>
            {
                // Dispatcher.Invoke runs the copy on the UI thread and blocks the raising thread
                // until it finishes, whichever thread raises StatusChanged.
                Dispatcher.Invoke(() =>
                {
                    viewModel.IsApiOnline = apiStatusService.IsApiOnline;
                    viewModel.IsWebOnline = apiStatusService.IsWebOnline;
                    viewModel.IsWorkerOnline = apiStatusService.IsWorkerOnline;
                    viewModel.ServerStatus = apiStatusService.Status;
                });
            };

            // Initial copy so the window shows the current status before the first StatusChanged
            // event.
            viewModel.IsApiOnline = apiStatusService.IsApiOnline;
            viewModel.IsWebOnline = apiStatusService.IsWebOnline;
            viewModel.IsWorkerOnline = apiStatusService.IsWorkerOnline;
            viewModel.ServerStatus = apiStatusService.Status;

            // Called without await, so the window is shown while initialization continues.
            viewModel.InitializeAsync();

            AppendLog("Calling window.Show()...");
            MainWindow = window;
            // Only from here does closing MainWindow end the application; before this, the process
            // stays alive until an explicit Shutdown call.
            ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
            window.Show();
            window.Activate();
            AppendLog("Window shown. OnStartup done.");
        }
        catch (Exception ex)
        {
            LogFatal("OnStartup", ex);
            // Rethrown after logging so a startup failure still surfaces.
            throw;
        }
        // Reached only on the successful path, after the main window is shown.
        base.OnStartup(e);
    }

    /// <summary>
    /// Because this is async void, WPF does not wait for it; Dispose and base.OnExit run only after
    /// StopAsync completes.
    /// </summary>
    protected override async void OnExit(System.Windows.ExitEventArgs e)
    {
        // Log where the exit comes from
        AppendLog($"OnExit called - ExitCode: {e.ApplicationExitCode}");
        // Records the full call stack to show which path triggered the exit.
        AppendLog($"Exit StackTrace: {new StackTrace(true)}");
        if (AppHost != null)
        {
            await AppHost.StopAsync();
            AppHost.Dispose();
        }

        base.OnExit(e);
    }

    protected override void OnSessionEnding(System.Windows.SessionEndingCancelEventArgs e)
    {
        AppendLog($"OnSessionEnding: {e.ReasonSessionEnding}");
        base.OnSessionEnding(e);
    }

    private static void AppendLog(string message)
    {
        try
        {
            // Uses the same round-trip timestamp format as LogFatal and the startup line, so
            // entries sort together.
            File.AppendAllText(StartupLogPath, $"[{DateTime.Now:O}] {message}\n");
        }
        catch
        {
            // Ignore logging failures – never crash on a log call!
        }
    }

    private static void LogFatal(string source, Exception? ex)
    {
        try
        {
            // Interpolating the exception writes its type, message and stack trace; a null
            // exception leaves the detail empty.
            File.AppendAllText(
                StartupLogPath,
                $"[{DateTime.Now:O}] FATAL ({source}): {ex}\n");
        }
        catch
        {
        }
    }
}
