namespace SyviRa.Api.Services;

/// <summary>
/// Thrown when the operator's catalog endpoint is unreachable, times out, or
/// returns a non-success status. Carries the HTTP status code so callers can
/// surface an actionable message to the UI.
/// </summary>
public sealed class FusionCatalogException : Exception
{
    /// <summary>
    /// The HTTP status of the failed catalog fetch, kept so callers can show a specific message.
    /// </summary>
    public int StatusCode { get; }
    public FusionCatalogException(int statusCode, string message) : base(message) { StatusCode = statusCode; }
}
