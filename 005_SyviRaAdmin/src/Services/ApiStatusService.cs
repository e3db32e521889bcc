/*
 * Tracks three health flags (API, web front end and worker process) by polling them together every
 * ten seconds once StartMonitoring runs. Each check writes its flag through a private setter that
 * raises StatusChanged only when the value actually flips, so subscribers hear about transitions
 * rather than every poll. CheckAllAsync runs the three checks concurrently and is called both by
 * the timer callback and by StartMonitoring, while StopMonitoring only halts the timer. Dispose
 * releases the timer and the probe HttpClient.
 */
using System.Net.Http;
using System.Timers;
using SyviRa.Admin.Models;

namespace SyviRa.Admin.Services;

public sealed class ApiStatusService : IApiStatusService, IDisposable
{
    private readonly ISyviRaApi _api;
    private readonly HttpClient _http;
    private readonly System.Timers.Timer _timer;
    private bool _isApiOnline;
    private bool _isWebOnline;
    private bool _isWorkerOnline;

    /// <summary>
    /// Probed in order; the first one that answers marks the web front end online.
    /// </summary>
    private static readonly string[] WebCandidates =
    [
        "http://localhost:5173",
        "http://localhost:3000",
        "http://localhost:5140"
    ];

    public event EventHandler? StatusChanged;

    public bool IsApiOnline
    {
        get => _isApiOnline;
        private set
        {
            if (_isApiOnline != value)
            {
                _isApiOnline = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public bool IsWebOnline
    {
        get => _isWebOnline;
        private set
        {
            if (_isWebOnline != value)
            {
                _isWebOnline = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public bool IsWorkerOnline
    {
        get => _isWorkerOnline;
        private set
        {
            if (_isWorkerOnline != value)
            {
                _isWorkerOnline = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>True when the API is online (used for main connectivity indicator).</summary>
    public bool IsOnline => IsApiOnline;

    /// <summary>Human-readable status message for the main connectivity indicator.</summary>
    public string Status => IsApiOnline
        ? "API online"
        : "API offline";

    public ApiStatusService(ISyviRaApi api)
    {
        _api = api;
        // The short timeout keeps an unreachable candidate from stalling the poll: three
        // sequential timeouts take at most about nine seconds, under the ten-second interval.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        _timer = new System.Timers.Timer(10000); // 10 seconds
        _timer.Elapsed += async (_, _) => await CheckAllAsync();
    }

    public async Task CheckAllAsync()
    {
        await Task.WhenAll(
            CheckApiAsync(),
            CheckWebAsync(),
            CheckWorkerAsync());
    }

    private async Task CheckApiAsync()
    {
        try
        {
            await _api.GetHealthAsync();
            IsApiOnline = true;
        }
        catch
        {
            IsApiOnline = false;
        }
    }

    private async Task CheckWebAsync()
    {
        foreach (var url in WebCandidates)
        {
            try
            {
                var response = await _http.GetAsync(url);
                // Any status below 500 counts as alive, so a 404 from a running server still sets
                // online; only a 5xx or an exception moves on to the next candidate.
                if (response.IsSuccessStatusCode || (int)response.StatusCode < 500)
                {
                    IsWebOnline = true;
                    return;
                }
            }
            catch { }
        }
        IsWebOnline = false;
    }

    private Task CheckWorkerAsync()
    {
        // The worker is judged only by whether a local process with this exact name exists, not by
        // any network probe.
        var processes = System.Diagnostics.Process.GetProcessesByName("SyviRa.SwWorker");
        IsWorkerOnline = processes.Length > 0;
        return Task.CompletedTask;
    }

    public void StartMonitoring()
    {
        _timer.Start();
        // Runs one check at once without awaiting it, since the timer's first tick comes only
        // after ten seconds.
        _ = CheckAllAsync();
    }

    public void StopMonitoring()
    {
        _timer.Stop();
    }

    public void Dispose()
    {
        _timer.Dispose();
        _http.Dispose();
    }
}
