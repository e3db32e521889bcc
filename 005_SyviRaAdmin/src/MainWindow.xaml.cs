/*
 * Code-behind for the ribbon main window. It logs its lifecycle (construction, load, closing,
 * closed) to its own log file in the temp folder. It forwards tree selections and project
 * double-clicks to MainWindowViewModel and runs a manual update check from a ribbon button. The
 * view model arrives through DataContext after construction, so the handlers look it up each time
 * and do nothing when it is absent.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using SyviRa.Admin.Services;
using SyviRa.Admin.ViewModels;
using SyviRa.Admin.Models;
using SyviRa.Admin.Views;
using SyviRa.Core.Support;

namespace SyviRa.Admin;

public partial class MainWindow : Fluent.RibbonWindow
{
    private static readonly string LogPath = System.IO.Path.Combine(Path.GetTempPath(), "syvira-admin-mainwindow.log");

    public MainWindow()
    {
        Log("MainWindow constructor called");
        try
        {
            // A XAML load failure is logged, then rethrown.
            InitializeComponent();
            Log("InitializeComponent completed");
        }
        catch (Exception ex)
        {
            Log($"ERROR in InitializeComponent: {ex}");
            throw;
        }

        Loaded += OnLoaded;
        Closed += OnClosed;
        Closing += OnClosing;
        Log("MainWindow constructor finished");
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Records whether the DataContext had been set by the time the window loaded.
        Log("MainWindow.Loaded - DataContext: " + (DataContext?.GetType().Name ?? "null"));
    }

    private async void CheckUpdates_Click(object sender, RoutedEventArgs e)
    {
        // Disabled during the check so repeated clicks cannot start overlapping checks; the
        // finally block re-enables it.
        CheckUpdatesButton.IsEnabled = false;
        CheckUpdatesButton.Header = DesktopLanguage.Text("Buscando actualizaciones…", "Checking for updates…");
        try
        {
            var available = await ManualUpdateCheck.CheckAsync();
            // The window may have closed during the await; no dialog is shown then.
            if (!IsVisible)
            {
                return;
            }

            // A null result means no update is available.
            if (available is null)
            {
                UpdateDialog.Show(
                    this,
                    DesktopLanguage.Text("SyviRa ya está actualizado.", "SyviRa is up to date."),
                    DesktopLanguage.Text("Actualizaciones de SyviRa", "SyviRa updates"),
                    false);
                return;
            }

            var install = UpdateDialog.Show(
                this,
                ManualUpdateCheck.InstallationPrompt(available),
                DesktopLanguage.Text("Instalar actualización ahora", "Install update now"),
                true);
            // UpdateDialog.Show returns true only when the user clicks its update button.
            if (install)
            {
                ManualUpdateCheck.InstallNow();
            }
        }
        catch (Exception ex)
        {
            Log($"Manual update check failed: {ex}");
            if (IsVisible)
            {
                UpdateDialog.Show(this, ex.Message, DesktopLanguage.Text("Actualizaciones de SyviRa", "SyviRa updates"), false);
            }
        }
        finally
        {
            CheckUpdatesButton.IsEnabled = true;
            // Restores the header through the "Ribbon_CheckUpdates" resource reference, replacing
            // the temporary text set at the start.
            CheckUpdatesButton.SetResourceReference(Fluent.Button.HeaderProperty, "Ribbon_CheckUpdates");
        }
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        Log($"MainWindow.Closing - Cancel: {e.Cancel}");
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        Log("MainWindow.Closed");
    }

    private void StagesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Only StageNode items change the view model's selection; other tree items are ignored.
        if (DataContext is MainWindowViewModel vm && e.NewValue is StageNode node)
        {
            vm.SelectedNode = node;
        }
    }

    private void ProjectsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        // Uses the list's selected item rather than the clicked element, so whatever item is
        // selected is the one opened.
        if (sender is not ListView list || list.SelectedItem is not ProjectListItemDto project)
        {
            return;
        }

        // CanExecute is checked first so a disabled command is not run.
        if (vm.OpenProjectFromListCommand.CanExecute(project))
        {
            vm.OpenProjectFromListCommand.Execute(project);
        }
    }

    private static void Log(string message)
    {
        try
        {
            File.AppendAllText(LogPath, $"[{DateTime.Now:O}] {message}\n");
        }
        catch
        {
            // Ignore logging failures
        }
    }
}
