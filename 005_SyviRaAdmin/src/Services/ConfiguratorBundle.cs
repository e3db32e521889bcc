using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SyviRa.Admin.Services;

/// <summary>
/// In-memory snapshot of a rendering bundle (its deployable static files), keyed by
/// path relative to the bundle root. Used to upload a configurator and to diff the
/// local files against what the web server is serving.
/// </summary>
public sealed class ConfiguratorBundle
{
    /// <summary>
    /// The limit is 100 MiB (104,857,600 bytes), counted over the files kept after exclusions.
    /// </summary>
    public const long MaxBytes = 100L * 1024 * 1024;

    private const string SourceFolder = "src";

    /// <summary>The rendering bundles live under <c>bundles</c> in the web path, otherwise under <c>Bundles</c> in the root path.</summary>
    public static string LocalBundlesRoot(string webPath, string rootPath) =>
        !string.IsNullOrWhiteSpace(webPath) ? Path.Combine(webPath, "bundles") : Path.Combine(rootPath, "Bundles");

    /// <summary>
    /// The server-root folder a configurator deploys into and serves from, derived from its
    /// <c>BundleUrl</c> (e.g. <c>/bundles/sample/</c> → <c>bundles/sample/</c>); <c>null</c> when
    /// it isn't laid out under <c>/bundles</c>.
    /// </summary>
    public static string? ServerDirectory(string? bundleUrl)
    {
        if (string.IsNullOrWhiteSpace(bundleUrl))
        {
            return null;
        }

        var url = bundleUrl.Trim();

        // Backslashes, "..", queries and fragments are rejected so the derived folder can't leave
        // /bundles or pick up extra URL parts.
        if (!url.StartsWith("/bundles/", StringComparison.OrdinalIgnoreCase)
            || url.Contains("..")
            || url.Contains('?')
            || url.Contains('#')
            || url.Contains('\\'))
        {
            // Not under the served /bundles root, or it would escape it
            return null;
        }

        var lastSlash = url.LastIndexOf('/');

        // With "/bundles/sample/index.html" the last slash comes at index 15 (more than 8), which
        // gives "/bundles/sample/". "/bundles/x" has its last slash at 8, so it gives null because
        // there is no subfolder.
        return lastSlash > "/bundles".Length ? url[..(lastSlash + 1)] : null;
    }

    // Files the server actually serves, compared against the live URL to decide whether
    // a configurator has unpublished changes.
    private static readonly HashSet<string> ServedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".html", ".htm", ".js", ".mjs", ".css", ".json", ".map", ".png", ".jpg", ".jpeg",
        ".gif", ".svg", ".webp", ".ico", ".woff", ".woff2", ".ttf", ".otf", ".txt", ".pdf",
        ".mp4", ".webm", ".wasm", ".xml"
    };

    private ConfiguratorBundle(IReadOnlyDictionary<string, byte[]> files) => Files = files;

    /// <summary>Relative path (forward slashes) → file bytes.</summary>
    public IReadOnlyDictionary<string, byte[]> Files { get; }

    /// <summary>Snapshot a bundle folder on disk, skipping the source workspace and tooling metadata.</summary>
    public static ConfiguratorBundle FromDirectory(string directory)
    {
        if (!File.Exists(Path.Combine(directory, "index.html")))
        {
            throw new InvalidDataException($"index.html is missing in the configurator folder: {directory}");
        }

        // The keys are case-insensitive, so paths that differ only in case collapse into one
        // entry. The sorted order keeps zip entries and diffs deterministic.
        var files = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        long total = 0;
        var stack = new Stack<string>();
        stack.Push(directory);

        while (stack.TryPop(out var current))
        {
            // Linked folders are rejected instead of followed, which prevents cycles and stops
            // files outside the folder from being included.
            if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException($"Linked directories cannot be uploaded: {current}");
            }

            foreach (var file in Directory.EnumerateFiles(current))
            {
                if (IsExcludedFile(Path.GetFileName(file)))
                {
                    continue;
                }

                if ((File.GetAttributes(file) & FileAttributes.ReparsePoint) != 0)
                {
                    throw new InvalidDataException($"Linked files cannot be uploaded: {file}");
                }

                var bytes = File.ReadAllBytes(file);
                total += bytes.Length;
                // The check runs after each file is read, so one file can push the total past the
                // limit before it throws.
                if (total > MaxBytes)
                {
                    throw new InvalidDataException("The configurator exceeds 100 MB.");
                }

                files[Path.GetRelativePath(directory, file).Replace('\\', '/')] = bytes;
            }

            foreach (var subdirectory in Directory.EnumerateDirectories(current))
            {
                // Only a top-level "src" folder is skipped; a "src" folder nested deeper is still
                // included.
                if (current == directory && Path.GetFileName(subdirectory).Equals(SourceFolder, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                stack.Push(subdirectory);
            }
        }

        return new ConfiguratorBundle(files);
    }

    /// <summary>Read the <c>bundle/</c> entries of an exported project package.</summary>
    public static ConfiguratorBundle FromPackage(string packagePath)
    {
        var files = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        long total = 0;
        using (var archive = ZipFile.OpenRead(packagePath))
        {
            foreach (var entry in archive.Entries)
            {
                // Entry names are matched case-sensitively, and folder entries (ending in '/') are
                // skipped.
                if (!entry.FullName.StartsWith("bundle/", StringComparison.Ordinal) || entry.FullName.EndsWith('/'))
                {
                    continue;
                }

                var relative = entry.FullName["bundle/".Length..];
                if (IsSource(relative) || IsExcludedFile(Path.GetFileName(relative)))
                {
                    continue;
                }

                // The limit uses the uncompressed length declared in the archive, and it is
                // checked before anything is read.
                total += entry.Length;
                if (total > MaxBytes)
                {
                    throw new InvalidDataException("The configurator exceeds 100 MB.");
                }

                using var stream = entry.Open();
                using var memory = new MemoryStream();
                stream.CopyTo(memory);
                files[relative] = memory.ToArray();
            }

            // Unlike FromDirectory, the index.html check happens after reading, because package
            // entries can come in any order.
            if (!files.ContainsKey("index.html"))
            {
                throw new InvalidDataException("The project package has no configurator index.html.");
            }

            return new ConfiguratorBundle(files);
        }
    }

    /// <summary>
    /// True when any file the server actually serves (static-file extensions) differs from —
    /// or can't be read at — its live URL. Source/tooling files are never served, so changes
    /// to them alone don't count.
    /// </summary>
    public async Task<bool> DiffersFromAsync(Func<string, CancellationToken, Task<byte[]?>> fetch, CancellationToken ct = default)
    {
        foreach (var (path, bytes) in Files)
        {
            // Files with extensions that aren't served have no live URL to compare against, so
            // they never count as changes.
            if (!ServedExtensions.Contains(Path.GetExtension(path)))
            {
                continue;
            }

            var remote = await fetch(path, ct);
            // A missing remote file (null) is treated as a difference, and the method returns at
            // the first mismatch.
            if (remote == null || !remote.AsSpan().SequenceEqual(bytes))
            {
                return true;
            }
        }

        return false;
    }

    public void WriteZip(string path)
    {
        // Create mode fails if the path already holds a file.
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (relative, bytes) in Files)
        {
            using var stream = archive.CreateEntry(relative, CompressionLevel.Optimal).Open();
            stream.Write(bytes);
        }
    }

    private static bool IsSource(string relative) =>
        relative.Split('/')[0].Equals(SourceFolder, StringComparison.OrdinalIgnoreCase);

    private static bool IsExcludedFile(string name) =>
        name.StartsWith(".syvira-", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".syvira-dependencies.json", StringComparison.OrdinalIgnoreCase);
}
