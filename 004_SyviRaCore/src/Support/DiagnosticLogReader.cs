using System.Text;

namespace SyviRa.Core.Support;

/// <summary>Reads the end of a log file that may still be written to.</summary>
public static class DiagnosticLogReader
{
    /// <summary>The last maxLines lines of the file, and at most its last maxChars characters.</summary>
    public static string ReadTail(string path, int maxLines, int maxChars)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // UTF-8 takes at most 4 bytes a character, so this many bytes hold the characters wanted.
        var start = Math.Max(0, stream.Length - 4L * maxChars);
        stream.Seek(start, SeekOrigin.Begin);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        var lines = reader.ReadToEnd().Replace("\r\n", "\n").Split('\n').ToList();
        // Reading from the middle of the file cuts its first line: it is dropped.
        if (start > 0 && lines.Count > 0) lines.RemoveAt(0);
        if (lines.Count > 0 && lines[^1].Length == 0) lines.RemoveAt(lines.Count - 1);
        var tail = string.Join(Environment.NewLine, lines.Skip(Math.Max(0, lines.Count - maxLines)));
        return tail.Length > maxChars ? tail[^maxChars..] : tail;
    }
}
