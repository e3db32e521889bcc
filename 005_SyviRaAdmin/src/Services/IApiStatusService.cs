namespace SyviRa.Admin.Services;

/// <summary>
/// Watches whether the API, the web and the worker are up.
/// </summary>
public interface IApiStatusService
{
    /// <summary>
    /// Raised on a change of any of the three states, possibly off the UI thread.
    /// </summary>
    event EventHandler? StatusChanged;

    bool IsApiOnline { get; }
    bool IsWebOnline { get; }
    bool IsWorkerOnline { get; }
    string Status { get; }

    void StartMonitoring();
}
