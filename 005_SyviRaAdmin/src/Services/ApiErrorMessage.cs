/*
 * Turns a failed API call into a display message: only a Refit ApiException with a non-empty body
 * is parsed, and the result is that body's "message" string, or null when the body isn't a JSON
 * object with a non-blank string there.
 */
using System.Text.Json;

namespace SyviRa.Admin.Services;

public static class ApiErrorMessage
{
    /// <summary>Extracts the API's user-readable "message" from a Refit error body, when one is available.</summary>
    public static string? From(Exception exception)
    {
        if (exception is not Refit.ApiException apiException || apiException.Content is not { Length: > 0 } content)
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(content);
            return document.RootElement.ValueKind == JsonValueKind.Object &&
                document.RootElement.TryGetProperty("message", out var message) &&
                message.ValueKind == JsonValueKind.String &&
                !string.IsNullOrWhiteSpace(message.GetString())
                ? message.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
