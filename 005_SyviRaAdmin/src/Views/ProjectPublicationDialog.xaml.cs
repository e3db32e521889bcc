using System.Windows;
using SyviRa.Admin.Models;
using SyviRa.Admin.Services;

namespace SyviRa.Admin.Views;

/// <summary>
/// Asks for the customer and domain a project (or a batch of projects) is published with, after
/// showing the publication quota the API reports.
/// </summary>
public partial class ProjectPublicationDialog : Window
{
    private ProjectPublicationDialog()
    {
        InitializeComponent();
    }

    public PublishProjectRequest? Request { get; private set; }

    private void Publish_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(CustomerBox.Text) || string.IsNullOrWhiteSpace(DomainBox.Text))
        {
            ErrorText.Text = "Customer name and domain are required.";
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        Request = new PublishProjectRequest(CustomerBox.Text.Trim(), DomainBox.Text.Trim());
        DialogResult = true;
    }

    /// <summary>
    /// The publication to send, or null when cancelled. Without a project id the dialog speaks of
    /// <paramref name="count"/> projects of the workspace <paramref name="workspaceName"/>.
    /// </summary>
    public static async Task<PublishProjectRequest?> ShowAsync(ISyviRaApi api, Guid? projectId, int count = 1, string? workspaceName = null)
    {
        var dialog = new ProjectPublicationDialog { Owner = Application.Current?.MainWindow };
        dialog.HeadingText.Text = projectId is null
            ? $"Publish {count} project(s) of “{workspaceName}”"
            : "Publish project";
        dialog.CustomerBox.Text = workspaceName ?? string.Empty;
        try
        {
            var quota = (await api.GetPublicationQuotaAsync(projectId)).Data;
            dialog.QuotaText.Text = quota is null
                ? "The publication quota could not be read."
                : $"Publications: {quota.Limit?.ToString() ?? "unlimited"} · used {quota.Used} · available {quota.Remaining?.ToString() ?? "unlimited"}";
        }
        catch (Exception ex)
        {
            dialog.QuotaText.Text = "The publication quota could not be read: " + (ApiErrorMessage.From(ex) ?? ex.Message);
        }

        return dialog.ShowDialog() == true ? dialog.Request : null;
    }
}
