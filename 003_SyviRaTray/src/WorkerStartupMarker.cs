/*
 * Detects when a background worker stops unexpectedly or fails to start, and reads a one-shot
 * startup marker file. The caller reports start and stop requests to the monitor, then calls
 * Observe repeatedly with the current running state. Observe returns a localized message only for
 * a stop that was not expected, and otherwise returns null. Consume returns true only for a marker
 * containing "1" that was written in the last five minutes.
 */
using SyviRa.Core.Support;

namespace SyviRa.Tray;

internal sealed class WorkerFailureMonitor
{
    private bool _wasRunning;
    private bool _intentionalStop;
    /// <summary>
    /// Set by StartRequested; cleared once the worker is seen running, on a stop request, or after
    /// a report.
    /// </summary>
    private DateTimeOffset? _startDeadline;

    internal WorkerFailureMonitor(bool initiallyRunning) => _wasRunning = initiallyRunning;

    internal void StartRequested(DateTimeOffset now)
    {
        _intentionalStop = false;
        _startDeadline = now.AddSeconds(10);
    }

    internal void StopRequested()
    {
        _intentionalStop = true;
        _startDeadline = null;
    }

    internal string? Observe(bool running, DateTimeOffset now, bool updateInProgress = false)
    {
        if (running)
        {
            _wasRunning = true;
            _startDeadline = null;
            return null;
        }

        // Expected stops are not reported, but the flags and deadline are still cleared.
        var expected = _intentionalStop || updateInProgress;
        if (_wasRunning)
        {
            _wasRunning = false;
            if (!expected)
            {
                _startDeadline = null;
                return DesktopLanguage.Text("El Worker se ha cerrado inesperadamente.", "The Worker stopped unexpectedly.");
            }
        }

        // Example: start requested at 12:00:00 and still not running at 12:00:10 gives one
        // startup-failure message, because the deadline is then cleared.
        if (_startDeadline is { } deadline && now >= deadline)
        {
            _startDeadline = null;
            if (!expected)
            {
                return DesktopLanguage.Text(
                    "El Worker no ha podido arrancar o se ha cerrado al iniciar.",
                    "The Worker could not start or stopped during startup.");
            }
        }

        return null;
    }
}

internal static class WorkerStartupMarker
{
    private const string MarkerName = "SyviRa-WorkerStart.pending";

    internal static bool Consume(string installationDirectory, DateTimeOffset now)
    {
        var path = Path.Combine(installationDirectory, MarkerName);
        try
        {
            if (!SupportDiagnostics.IsSafeFile(path) || new FileInfo(path).Length > 8 || File.ReadAllText(path) != "1")
            {
                return false;
            }

            // The timestamp is read before deletion, and a valid marker is deleted even when
            // stale, so it counts at most once.
            var written = File.GetLastWriteTimeUtc(path);
            File.Delete(path);
            var age = now.UtcDateTime - written;
            // A negative age, meaning a write time in the future, is rejected.
            return age >= TimeSpan.Zero && age <= TimeSpan.FromMinutes(5);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return false;
        }
    }
}
