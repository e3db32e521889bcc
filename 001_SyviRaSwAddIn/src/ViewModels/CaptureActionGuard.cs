/*
 * Checks three preconditions before running a capture, in order: a non-blank token, a selected
 * project and a selected model. It warns and returns at the first one missing. An HTTP 401 from
 * the API invalidates the session and warns that it expired; any other exception reaches the
 * caller unchanged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Refit;

namespace SyviRa.SwAddIn.ViewModels
{
    internal static class CaptureActionGuard
    {
        internal const string LoginRequired = "Inicia sesión con Login en SyviRa Capture antes de capturar.";
        internal const string SessionExpired = "La sesión de SyviRa Capture ha caducado o no es válida. Pulsa Login e inicia sesión de nuevo antes de capturar.";

        internal static async Task RunAsync(
            string? token,
            bool hasProject,
            bool hasModel,
            Func<Task> capture,
            Action<string> warn,
            Action invalidateSession)
        {
            // A token of only whitespace counts as missing, so no capture is attempted without a
            // login.
            if (string.IsNullOrWhiteSpace(token))
            {
                warn(LoginRequired);
                return;
            }

            if (!hasProject)
            {
                warn("Selecciona un proyecto antes de capturar.");
                return;
            }

            if (!hasModel)
            {
                warn("Selecciona el modelo en Captured Models antes de capturar.");
                return;
            }

            try
            {
                await capture();
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                invalidateSession();
                warn(SessionExpired);
            }
        }
    }
}
