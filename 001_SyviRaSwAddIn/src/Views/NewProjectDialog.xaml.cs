/*
 * Creates a project under one of the groups the API returns. Groups load once the window is shown.
 * Create checks the group selection and the required code and name, then calls the projects API.
 * On success it exposes the result through CreatedProject and closes with DialogResult true;
 * errors stay in StatusText.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SyviRa.SwAddIn.Api;

namespace SyviRa.SwAddIn.Views
{
    public partial class NewProjectDialog : Window
    {
        private readonly SessionStore _session;
        private readonly ApiClientFactory _apis;

        /// <summary>
        /// Null until creation succeeds, so read it only after ShowDialog returned true.
        /// </summary>
        internal ProjectListItemDto CreatedProject { get; private set; }

        internal NewProjectDialog(SessionStore session, ApiClientFactory apis)
        {
            InitializeComponent();
            _session = session;
            _apis = apis;
            // Groups are fetched after the window loads, and LoadGroupsAsync catches its own
            // exceptions, so this async handler does not throw.
            Loaded += async (_, _) => await LoadGroupsAsync();
        }

        private async Task LoadGroupsAsync()
        {
            try
            {
                var result = await _apis.Groups().GetGroupsAsync();
                // With no groups the combo stays empty, and Create then stops at "select a group".
                if (result.Data == null || result.Data.Count == 0)
                {
                    StatusText.Text = "No hay grupos accesibles. Crea uno desde el panel admin antes de continuar.";
                    return;
                }
                GroupCombo.ItemsSource = result.Data;
                // Preselects the group whose Code matches "default" in any case, such as
                // "Default"; otherwise the first group returned is selected.
                GroupCombo.SelectedItem = result.Data.FirstOrDefault(g => string.Equals(g.Code, "default", System.StringComparison.OrdinalIgnoreCase))
                    ?? result.Data[0];
            }
            catch (Exception ex)
            { StatusText.Text = "Error cargando grupos: " + ex.Message; }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        private async void Create_Click(object sender, RoutedEventArgs e)
        {
            StatusText.Text = "";

            if (GroupCombo.SelectedItem is not GroupListItemDto group)
            { StatusText.Text = "Selecciona un grupo."; return; }

            string code = CodeBox.Text.Trim();
            string name = NameBox.Text.Trim();
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(name))
            { StatusText.Text = "Código y nombre son obligatorios."; return; }

            try
            {
                // The description is trimmed but may be empty; only code and name are required.
                var request = new CreateProjectRequestDto(group.Id, code, name, DescriptionBox.Text?.Trim());
                var result = await _apis.Projects().CreateProjectAsync(request);

                if (result.Data == null)
                { StatusText.Text = result.Message ?? "No se pudo crear."; return; }

                CreatedProject = result.Data;
                DialogResult = true;
                Close();
            }
            catch (Refit.ApiException apiEx)
            { StatusText.Text = $"API {(int)apiEx.StatusCode}: {apiEx.ReasonPhrase}"; }
            catch (Exception ex)
            { StatusText.Text = ex.Message; }
        }
    }
}
