/*
 * Packs an installed static web folder into a new ZIP archive. Create first requires a non-empty
 * index.html and refuses a root or ancestor directory that is a reparse point, then AddFiles walks
 * the tree recursively. It adds only files with listed extensions and skips dot-prefixed names,
 * names ending in a dot or space, package and appsettings files, and reserved top-level folders.
 */
using System.IO;
using System.IO.Compression;

namespace SyviRa.Admin.Services;

/// <summary>Creates the portable singular ZIP that contains a complete static portal.</summary>
public static class PortalPackage
{
    /// <summary>
    /// Matching ignores case, so ".PNG" is accepted like ".png"; files with any other extension are
    /// silently skipped.
    /// </summary>
    static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    { ".html", ".js", ".mjs", ".css", ".json", ".png", ".jpg", ".jpeg", ".svg", ".gif", ".webp",
      ".ico", ".woff", ".woff2", ".ttf", ".otf", ".txt", ".md", ".webmanifest", ".avif", ".mp4", ".webm", ".pdf" };

    /// <summary>
    /// Checked only for direct children of the root.
    /// </summary>
    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    { "bundles", "uploads", "api", "hub", "src", "node_modules", "data", "models", "output", "documents", "logs" };

    public static void Create(string root, string destination)
    {
        var index = Path.Combine(root, "index.html");
        if (!File.Exists(index) || new FileInfo(index).Length == 0)
            throw new InvalidDataException("The installed web folder must contain a non-empty index.html.");

        // Keep only the entry and its subordinate paths. A relative child must not bypass this boundary by linking to a parent.
        for (var parent = new DirectoryInfo(root); parent is not null; parent = parent.Parent)
            RejectLink(parent.FullName);
        // Create mode makes a new file and throws if the destination already exists.
        using var archive = ZipFile.Open(destination, ZipArchiveMode.Create);
        AddFiles(root, root, archive);
    }

    static void RejectLink(string path)
    {
        if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
            throw new InvalidDataException("Linked portal files and directories are not supported.");
    }

    static void AddFiles(string root, string directory, ZipArchive archive)
    {
        foreach (var path in Directory.EnumerateFileSystemEntries(directory))
        {
            var name = Path.GetFileName(path);
            // These filters apply to directories as well as files, so a skipped directory such as
            // ".git" is never entered.
            if (name.StartsWith('.') || name.EndsWith('.') || name.EndsWith(' ') ||
                name.Equals("package.json", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("appsettings.json", StringComparison.OrdinalIgnoreCase) ||
                name.StartsWith("appsettings.", StringComparison.OrdinalIgnoreCase)) continue;
            // With root "C:\site", "C:\site\data" is skipped but "C:\site\assets\data" is still
            // packed.
            if (directory == root && Reserved.Contains(name)) continue;
            // Checked before recursing, so a linked directory is never followed; a single link
            // aborts the whole package.
            RejectLink(path);
            if (Directory.Exists(path)) AddFiles(root, path, archive);
            else if (Extensions.Contains(Path.GetExtension(path)))
            {
                // For root "C:\site", "C:\site\css\app.css" becomes the entry "css/app.css".
                var entry = Path.GetRelativePath(root, path).Replace('\\', '/');
                // A longer entry name aborts the whole operation instead of being skipped.
                if (entry.Length > 220) throw new InvalidDataException("Portal path is too long: " + entry);
                archive.CreateEntryFromFile(path, entry);
            }
        }
    }
}
