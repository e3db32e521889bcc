/*
 * Replaces the contents of the configured web folder with a zipped Portal build and can switch
 * back to the build it replaced. PublishAsync extracts the zip into a random staging folder under
 * the history folder, checking each entry's name, type and size. ActivateAsync then backs up the
 * live files, copies the new files in with index.html last, and keeps the backup as "previous".
 * RestoreAsync activates "previous" through the same path. One semaphore serialises status,
 * publish and restore because they all touch the history folders.
 */
using Microsoft.Extensions.Options;
using SyviRa.Api.Localization;
using SyviRa.Core.Configuration;
using System.Text.Json.Nodes;

namespace SyviRa.Api.Services;

// Publishes a complete browser Portal build as an atomic replacement.
public sealed class PortalDeploymentService(IOptions<StorageOptions> options, ILogger<PortalDeploymentService> logger)
{
    /// <summary>
    /// Extension allow-list: other files are refused in uploads and ignored when listing the live
    /// web folder.
    /// </summary>
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase){".html",".js",".mjs",".css",".json",".png",".jpg",".jpeg",".svg",".gif",".webp",".ico",".woff",".woff2",".ttf",".otf",".txt",".md",".webmanifest",".avif",".mp4",".webm",".pdf"};
    /// <summary>
    /// Top-level names a zip may not write and that listing of the web root skips, so these folders
    /// are never copied, backed up or deleted.
    /// </summary>
    private static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase){"bundles","uploads","api","hub","src","node_modules","data","models","output","documents","logs"};
    public const long MaxBytes = 100L*1024*1024;
    /// <summary>
    /// 300 MiB, compared against the sum of the entries' declared uncompressed sizes.
    /// </summary>
    private const long MaxExpandedBytes = 300L*1024*1024;
    /// <summary>
    /// Initial and maximum count of one, so only one status, publish or restore call runs at a
    /// time.
    /// </summary>
    private readonly SemaphoreSlim gate = new(1,1);
    /// <summary>
    /// Read on every access; throws when WebPath is not configured.
    /// </summary>
    private string WebRoot => Path.GetFullPath(options.Value.WebPath ?? throw new InvalidOperationException("Storage:WebPath is not configured."));
    private string History => Path.GetFullPath(Path.Combine(options.Value.RootPath, "Data", "PortalHistory"));
    /// <summary>
    /// Holds the build that the last activation replaced.
    /// </summary>
    private string Previous => Path.Combine(History, "previous");

    public async Task<object> StatusAsync(CancellationToken ct)
    {
        // Taken under the gate so the check never sees "previous" while it is being moved.
        await gate.WaitAsync(ct);
        try
        {
            return new { previousAvailable = File.Exists(Path.Combine(Previous, "index.html")) };
        }
        finally { gate.Release(); }
    }

    // Validate the complete uploaded artifact before replacing any web asset.
    public async Task PublishAsync(Stream zip, CancellationToken ct)
    {
        await gate.WaitAsync(ct);
        string? staging = null;
        try
        {
            // Runs before any history or staging folder is created.
            ValidateRoots();
            Directory.CreateDirectory(History);
            staging = Path.Combine(History, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(staging);
            // leaveOpen keeps the caller's stream open after the archive is disposed.
            using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Read, leaveOpen:true))
            {
                // The count includes directory entries.
                if (archive.Entries.Count > 10_000) throw new InvalidDataException(ApiTexts.PortalTooManyFiles.Original());
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                long total = 0;
                foreach (var entry in archive.Entries)
                {
                    ct.ThrowIfCancellationRequested();
                    string name = entry.FullName;
                    // Directory entries are skipped; folders are created from the file paths
                    // instead.
                    if (name.EndsWith('/')) continue;
                    // Refuses disallowed names, duplicates that differ only in case, such as
                    // "App.js" and "app.js", and entries whose Unix mode in the upper 16 bits
                    // marks a symbolic link (0xA000).
                    if (!Allowed(name) || !names.Add(name) || ((entry.ExternalAttributes >> 16) & 0xF000) == 0xA000)
                        throw new InvalidDataException(ApiTexts.PortalInvalidFile.Original(name));
                    // checked makes an overflowing sum throw instead of wrapping below the limit.
                    total = checked(total + entry.Length);
                    if (total > MaxExpandedBytes) throw new InvalidDataException(ApiTexts.PortalExpandedTooLarge.Original());
                    // Allowed has already refused empty or dot-leading segments, backslashes and
                    // colons, so the name stays relative to staging.
                    string target = Path.Combine(staging, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    await using var input = entry.Open();
                    await using var output = File.Create(target);
                    byte[] buffer = new byte[81_920]; long written = 0;
                    while (true)
                    {
                        int read = await input.ReadAsync(buffer, ct);
                        if (read == 0) break;
                        // Bytes beyond the declared length are refused, so the declared sizes
                        // summed above bound what is actually written.
                        written += read; if (written > entry.Length) throw new InvalidDataException(ApiTexts.PortalInvalidEntrySize.Original());
                        await output.WriteAsync(buffer.AsMemory(0, read), ct);
                    }
                }
                // index.html must be at the archive root and must not be empty.
                if (!names.Contains("index.html") || new FileInfo(Path.Combine(staging,"index.html")).Length==0) throw new InvalidDataException(ApiTexts.PortalIndexMissing.Original());
                ct.ThrowIfCancellationRequested();
                await ActivateAsync(staging);
                return;
            }
        }
        finally
        {
            // Staging is removed in every case, and the inner finally releases the gate even if
            // that removal throws.
            try { if (staging != null && Directory.Exists(staging)) Directory.Delete(staging,true); }
            finally { gate.Release(); }
        }
    }

    public async Task RestoreAsync(CancellationToken ct)
    {
        await gate.WaitAsync(ct);
        try
        {
            // When restoring, the live build becomes the new "previous", so two restores in a row
            // switch back and forth between the two builds.
            ValidateRoots(); NoLinks(Previous);
            if (!File.Exists(Path.Combine(Previous,"index.html"))) throw new InvalidDataException(ApiTexts.PortalNoPrevious.Original());
            await ActivateAsync(Previous);
        }
        finally { gate.Release(); }
    }

    private void ValidateRoots()
    {
        // Fails when history lies inside the web root, e.g. web root C:\site with history
        // C:\site\Data\PortalHistory, or when the web root path starts with the history path.
        if (History.StartsWith(WebRoot.TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || WebRoot.StartsWith(History, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Portal history must be outside the public web folder.");
        NoLinks(WebRoot); NoLinks(History); Directory.CreateDirectory(WebRoot);
    }
    private static bool Allowed(string name)
    {
        // Names are at most 220 characters, use only forward slashes and contain no colon.
        if (name.Length>220 || name.Contains('\\') || name.Contains(':')) return false;
        var parts=name.Split('/');
        // Each segment must be non-empty, must not start with a dot (this rules out ".." and
        // hidden names) and must not end with a dot or a space.
        if (!parts.All(p=>p.Length>0 && !p.StartsWith('.') && !p.EndsWith('.') && !p.EndsWith(' ') && p.IndexOfAny(Path.GetInvalidFileNameChars())<0)) return false;
        if (Reserved.Contains(parts[0])) return false;
        // Configuration and package files are refused at any depth.
        if (parts.Any(p=>p.Equals("appsettings.json",StringComparison.OrdinalIgnoreCase)||p.StartsWith("appsettings.",StringComparison.OrdinalIgnoreCase)||p.Equals("package.json",StringComparison.OrdinalIgnoreCase))) return false;
        // A name without an extension yields "" and is refused.
        return Extensions.Contains(Path.GetExtension(name));
    }
    private static void NoLinks(string path)
    {
        // Checks the path and each existing ancestor, then the path itself when it is a file.
        for (var d=new DirectoryInfo(path); d!=null; d=d.Parent)
            if (d.Exists && (d.Attributes & FileAttributes.ReparsePoint)!=0) throw new InvalidDataException(ApiTexts.PortalLinkedDirectories.Original());
        if (File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReparsePoint)!=0) throw new InvalidDataException(ApiTexts.PortalLinkedFiles.Original());
    }
    /// <summary>
    /// Lazily and recursively yields relative paths with forward slashes. It skips reserved
    /// top-level names, hidden directories and disallowed files, and throws on any link it meets.
    /// </summary>
    private static IEnumerable<string> Files(string root, string relative="")
    {
        foreach (var child in Directory.EnumerateFileSystemEntries(Path.Combine(root,relative)))
        {
            string rel=Path.GetRelativePath(root,child).Replace('\\','/');
            if (relative.Length==0 && Reserved.Contains(Path.GetFileName(child))) continue;
            NoLinks(child);
            if (Directory.Exists(child))
            {
                // Never expose hidden directories.
                if (Path.GetFileName(child).StartsWith('.')) continue;
                foreach (var nested in Files(root,rel)) yield return nested;
            }
            else if (Allowed(rel)) yield return rel;
        }
    }
    private static void Copy(string source,string target,string name)
    {
        // Copies to a temporary name beside the target and then replaces the target, so readers
        // never see a partly copied file.
        string path=Path.Combine(target,name); NoLinks(path); Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temp=path+"."+Guid.NewGuid().ToString("N")+".tmp"; try { File.Copy(Path.Combine(source,name),temp); File.Move(temp,path,true); } finally { if(File.Exists(temp))File.Delete(temp); }
    }
    private static Task MoveDirectoryAsync(string source,string destination)
    {
        // Refuses to merge into an existing directory.
        if (Directory.Exists(destination)) throw new IOException("Portal backup directory collision.");
        Directory.Move(source,destination); return Task.CompletedTask;
    }
    private async Task ActivateAsync(string source)
    {
        // Random names keep repeated activations from colliding.
        string backup=Path.Combine(History,"backup-"+Guid.NewGuid().ToString("N")); string retired=Path.Combine(History,"retired-"+Guid.NewGuid().ToString("N"));
        bool previousMoved=false; Directory.CreateDirectory(backup);
        // Both lists are built before any copying starts, so they do not change as the web root
        // changes.
        var oldFiles=Files(WebRoot).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Replace index.html after all dependencies are in place so an interrupted publish is invisible to users.
        var newFiles=Files(source).OrderBy(n => n.Equals("index.html",StringComparison.OrdinalIgnoreCase) ? 1 : 0).ToArray();
        // Every destination is checked before any file is touched.
        foreach (var rel in newFiles) NoLinks(Path.Combine(WebRoot,rel));
        // The backup is made outside the try, so a failure here stops before any live file
        // changes.
        foreach (var rel in oldFiles) Copy(WebRoot,backup,rel);
        try
        {
            foreach (var rel in newFiles) Copy(source,WebRoot,rel);
            // Files under assets/ are kept even when the new build lacks them.
            foreach (var rel in oldFiles.Except(newFiles,StringComparer.OrdinalIgnoreCase))
                if (!rel.StartsWith("assets/",StringComparison.OrdinalIgnoreCase)) File.Delete(Path.Combine(WebRoot,rel));
            // Rotation: the old "previous" moves to retired and the fresh backup becomes
            // "previous".
            if (Directory.Exists(Previous)) { await MoveDirectoryAsync(Previous,retired); previousMoved=true; }
            await MoveDirectoryAsync(backup,Previous);
        }
        catch
        {
            try {
                // Rollback puts the old files back with index.html last, then removes files that
                // only the new build added.
                foreach (var rel in oldFiles.OrderBy(n => n.Equals("index.html",StringComparison.OrdinalIgnoreCase) ? 1 : 0)) Copy(backup,WebRoot,rel);
                foreach (var rel in newFiles.Where(n=>!oldFiles.Contains(n))) { string p=Path.Combine(WebRoot,rel); if(File.Exists(p))File.Delete(p); }
            }
            finally
            {
                // Returns the old "previous" to its place if it had been moved.
                if (previousMoved) await MoveDirectoryAsync(retired,Previous);
            }
            throw;
        }
        if (previousMoved)
        {
            // Removing retired is best effort; the update stands and only a warning is logged.
            try { Directory.Delete(retired,true); }
            catch(Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { logger.LogWarning(ex,"Portal updated but obsolete backup could not be removed: {Directory}",retired); }
        }
    }
}
