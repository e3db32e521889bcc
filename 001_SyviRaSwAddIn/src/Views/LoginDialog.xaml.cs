/*
 * Signs the user in through the auth API, with base URL and email prefilled from the stored
 * session. On success it stores the access token and the email, plus the password only when
 * Remember is ticked, then closes with DialogResult true. Failures stay on screen in StatusText
 * and keep the dialog open.
 */
using System.Windows;
using SyviRa.SwAddIn.Api;

namespace SyviRa.SwAddIn.Views
{
    public partial class LoginDialog : Window
    {
        private readonly SessionStore _session;
        private readonly ApiClientFactory _apis;

        internal LoginDialog(SessionStore session, ApiClientFactory apis)
        {
            InitializeComponent();
            _session = session;
            _apis = apis;
            BaseUrlBox.Text = session.BaseUrl;
            EmailBox.Text = session.Email ?? string.Empty;

            // A saved password means Remember was ticked last time, so the box starts checked.
            // Unticking it before the next login stores null instead of the password.
            if (!string.IsNullOrEmpty(session.SavedPassword))
            {
                PasswordBox.Password = session.SavedPassword;
                RememberCheck.IsChecked = true;
            }

            // Foco en el primer campo que haga falta rellenar, para no obligar a
            // teclear de nuevo lo que ya está guardado.
            if (string.IsNullOrEmpty(EmailBox.Text))
                EmailBox.Focus();
            else if (string.IsNullOrEmpty(PasswordBox.Password))
                PasswordBox.Focus();
            else
                PasswordBox.SelectAll();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            StatusText.Text = "";
            string baseUrl = BaseUrlBox.Text.Trim();
            string email = EmailBox.Text.Trim();
            string password = PasswordBox.Password;

            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            { StatusText.Text = "Completa todos los campos."; return; }

            try
            {
                // The session is saved with the new base URL and a null token before Auth() is
                // called, so a failed login leaves no previous token in place.
                _session.Save(null, _session.ActiveProjectId, baseUrl);
                var result = await _apis.Auth().LoginAsync(new LoginRequest(email, password));
                // A response without Data is treated as a rejected login: the server's message is
                // shown, or a generic one when it has none.
                if (result.Data == null)
                { StatusText.Text = result.Message ?? "Login falló."; return; }

                _session.Save(result.Data.AccessToken, _session.ActiveProjectId, baseUrl);
                _session.SaveCredentials(email, RememberCheck.IsChecked == true ? password : null);
                DialogResult = true;
                Close();
            }
            catch (Refit.ApiException apiEx)
            { StatusText.Text = $"API {(int)apiEx.StatusCode}: {apiEx.ReasonPhrase}"; }
            catch (System.Exception ex)
            { StatusText.Text = ex.Message; }
        }
    }
}
