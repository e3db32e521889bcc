namespace SyviRa.Core.Support;

public static class SupportDiagnostics
{
    /// <summary>
    /// True for an existing plain file; false for a directory, a link or reparse point, or a path
    /// that cannot be read, so a marker planted as a link is never followed.
    /// </summary>
    public static bool IsSafeFile(string path)
    {
        try
        {
            var info = new FileInfo(path);
            return info.Exists && (info.Attributes & (FileAttributes.ReparsePoint | FileAttributes.Directory)) == 0
                && info.LinkTarget is null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }
}
