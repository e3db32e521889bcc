/*
 * Builds and shows a small modal message window entirely in code. It serves both plain notices and
 * an update confirmation. With showCancel false there is a single Close button. With true, an
 * Update now button is placed before a Cancel button, and only clicking Update now makes Show
 * return true. Closing the window by any other means returns false.
 */
using System.Windows;
using SyviRa.Core.Support;

namespace SyviRa.Admin.Views;

public static class UpdateDialog
{
    public static bool Show(Window? owner, string message, string title, bool showCancel)
    {
        // FontMain and BackgroundBrush are looked up in application resources, and FindResource
        // throws if either key is missing.
        var dialog = new Window
        {
            Title = title,
            Owner = owner,
            Width = 500,
            Height = 220,
            ResizeMode = System.Windows.ResizeMode.NoResize,
            WindowStartupLocation = owner is null ? System.Windows.WindowStartupLocation.CenterScreen : System.Windows.WindowStartupLocation.CenterOwner,
            FontFamily = (System.Windows.Media.FontFamily)System.Windows.Application.Current.FindResource("FontMain"),
            Background = (System.Windows.Media.Brush)System.Windows.Application.Current.FindResource("BackgroundBrush")
        };

        var text = new System.Windows.Controls.TextBlock
        {
            Text = message,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(24),
            FontSize = 13
        };
        // A dynamic resource reference, so the text colour follows theme changes while the dialog
        // is open.
        text.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "TextBrush");

        var scrollViewer = new System.Windows.Controls.ScrollViewer
        {
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto
        };
        scrollViewer.Content = text;

        // IsCancel lets Escape close the dialog; this button is the default only when there is no
        // update button.
        var close = new System.Windows.Controls.Button
        {
            Content = showCancel ? DesktopLanguage.Text("Cancelar", "Cancel") : DesktopLanguage.Text("Cerrar", "Close"),
            Width = 120,
            Margin = new System.Windows.Thickness(0, 10, 0, 0),
            IsDefault = !showCancel,
            IsCancel = true
        };

        var result = false;
        System.Windows.Controls.Button? update = null;
        if (showCancel)
        {
            update = new System.Windows.Controls.Button
            {
                Content = DesktopLanguage.Text("Actualizar ahora", "Update now"),
                Width = 120,
                Margin = new System.Windows.Thickness(0, 10, 12, 0),
                IsDefault = true
            };
            update.Click += (_, _) =>
            {
                // The captured local is read after ShowDialog returns.
                result = true;
                dialog.Close();
            };
        }

        var panel = new System.Windows.Controls.StackPanel
        {
            Children =
            {
                scrollViewer,
                new System.Windows.Controls.StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Children =
                    {
                        close
                    }
                }
            }
        };

        if (update is not null)
        {
            (panel.Children[1] as System.Windows.Controls.StackPanel)!.Children.Insert(0, update);
        }

        dialog.Content = panel;
        close.Click += (_, _) => dialog.Close();
        // Blocks until the window closes.
        dialog.ShowDialog();
        return result;
    }
}
