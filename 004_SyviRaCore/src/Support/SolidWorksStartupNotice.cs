namespace SyviRa.Core.Support;

/// <summary>
/// A notice file left in the installation directory when SOLIDWORKS must be opened by hand, so the
/// desktop side can tell the user. Clear removes it before the next start.
/// </summary>
public static class SolidWorksStartupNotice
{
    private const string NoticeName = "SyviRa-SolidWorksStart.pending";

    public static void Request(string installationDirectory)
    {
        try
        {
            File.WriteAllText(Path.Combine(installationDirectory, NoticeName), "1");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    public static void Clear(string installationDirectory)
    {
        var path = Path.Combine(installationDirectory, NoticeName);
        try
        {
            if (SupportDiagnostics.IsSafeFile(path)) File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
