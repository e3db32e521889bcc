/*
 * Tests two tray helpers. WorkerStartupMarker consumes a pending-start marker file from a
 * directory, and WorkerFailureMonitor turns observed running states into failure reports. A marker
 * is accepted once, with content "1", and only while recent. A monitor reports an unexpected stop
 * once and reports a start that is still not running after a delay. It stays silent after a
 * requested stop.
 */
using SyviRa.Tray;

namespace SyviRa.Tests;

public sealed class WorkerStartupMarkerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary directory, which Dispose removes recursively.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("syvira-tray-").FullName;
    private string Marker => Path.Combine(_directory, "SyviRa-WorkerStart.pending");

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public void FreshMarkerCountsOnce()
    {
        File.WriteAllText(Marker, "1");

        Assert.True(WorkerStartupMarker.Consume(_directory, DateTimeOffset.UtcNow));
        Assert.False(File.Exists(Marker));
        Assert.False(WorkerStartupMarker.Consume(_directory, DateTimeOffset.UtcNow));
    }

    [Fact]
    public void StaleMarkerIsRefusedAndDeleted()
    {
        File.WriteAllText(Marker, "1");
        // Back-dating the marker ten minutes puts it outside the accepted age, and the refused
        // marker is still deleted.
        File.SetLastWriteTimeUtc(Marker, DateTime.UtcNow.AddMinutes(-10));

        Assert.False(WorkerStartupMarker.Consume(_directory, DateTimeOffset.UtcNow));
        Assert.False(File.Exists(Marker));
    }

    [Fact]
    public void MarkerWithOtherContentIsRefused()
    {
        File.WriteAllText(Marker, "yes");

        Assert.False(WorkerStartupMarker.Consume(_directory, DateTimeOffset.UtcNow));
    }
}

public class WorkerFailureMonitorTests
{
    private static readonly DateTimeOffset Now = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void UnexpectedStopIsReported()
    {
        var monitor = new WorkerFailureMonitor(initiallyRunning: true);

        Assert.NotNull(monitor.Observe(false, Now));
        // A second stopped observation after the report returns null, so one stop is reported only
        // once.
        Assert.Null(monitor.Observe(false, Now.AddSeconds(1)));
    }

    [Fact]
    public void FailedStartIsReportedAfterTheDeadline()
    {
        var monitor = new WorkerFailureMonitor(initiallyRunning: false);
        monitor.StartRequested(Now);

        Assert.Null(monitor.Observe(false, Now.AddSeconds(5)));
        // Still stopped five seconds after the start request gives no report, and at ten seconds
        // it is reported, so the deadline falls in between.
        Assert.NotNull(monitor.Observe(false, Now.AddSeconds(10)));
    }

    [Fact]
    public void RequestedStopIsNotReported()
    {
        var monitor = new WorkerFailureMonitor(initiallyRunning: true);
        monitor.StopRequested();

        Assert.Null(monitor.Observe(false, Now));
        Assert.Null(monitor.Observe(false, Now.AddMinutes(1)));
    }
}
