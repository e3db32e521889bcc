using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// How the worker reaches SolidWorks, and how it tells that SolidWorks has gone away.
/// </summary>
internal static class SolidWorksConnection
{
    /// <summary>CO_E_SERVER_EXEC_FAILURE: COM could not start SolidWorks in this session.</summary>
    internal const int ServerExecutionFailed = unchecked((int)0x80080005);

    // RPC_E_DISCONNECTED, RPC_E_SERVERFAULT, RPC_S_SERVER_UNAVAILABLE, RPC_S_CALL_FAILED, CO_E_OBJNOTCONNECTED.
    private static readonly int[] LostCodes =
    [
        unchecked((int)0x80010108), unchecked((int)0x80010105), unchecked((int)0x800706BA),
        unchecked((int)0x800706BE), unchecked((int)0x800401FD)
    ];

    /// <summary>
    /// Creates the application object through the interop's SldWorks class: with the SolidWorks interop on
    /// Windows this starts SolidWorks, or attaches to it, over COM; built against the interop stand-in it
    /// creates the stand-in's in-memory application.
    /// </summary>
    internal static SldWorks Open() => new SldWorks();

    /// <summary>Whether the exception, or one it wraps, means the SolidWorks process is gone.</summary>
    internal static bool IsLost(Exception exception) => exception switch
    {
        InvalidComObjectException => true,
        COMException com when LostCodes.Contains(com.HResult) => true,
        { InnerException: { } inner } => IsLost(inner),
        _ => false,
    };
}

/// <summary>
/// SolidWorks cannot be started by the worker and must be opened by hand.
/// </summary>
public sealed class SolidWorksStartupRequiredException(string message, Exception? innerException = null)
    : Exception(message, innerException);
