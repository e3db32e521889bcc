/*
 * Stores a native CAD file in a project's models folder under its own name, never overwriting a
 * file that holds different content. ResolveModelsPath picks that folder, either an explicit
 * absolute path or the group and project folder under the projects root. ArchiveAsync streams the
 * input into a temporary file in the folder, enforces the size limits and then moves the file into
 * place. ArchiveExistingAsync opens a file already on disk and passes it to ArchiveAsync.
 * RejectLinks refuses any path that has a reparse point in it or in any of its ancestors.
 */
using SyviRa.Api.Localization;
using Microsoft.Extensions.Options;
using SyviRa.Core.Configuration;
using System.Security.Cryptography;

namespace SyviRa.Api.Services;

/// <summary>
/// Derives from IOException, so handlers that catch IOException also catch a content conflict.
/// </summary>
public sealed class NativeCadMasterConflictException(string message) : IOException(message);

public sealed record NativeCadMasterArchiveResult(string CadMasterPath, string ModelsPath);

/// <summary>
/// Archives the current native CAD document beside ordinary project models.
/// </summary>
public sealed class NativeCadMasterArchive(IOptions<StorageOptions> storage)
{
    /// <summary>
    /// 256 MiB, which is 268,435,456 bytes, the most ArchiveAsync will accept from the input
    /// stream.
    /// </summary>
    public const long MaximumBytes = 256L * 1024 * 1024;

    public string ResolveModelsPath(string? modelsPath, string groupCode, string projectCode)
    {
        // Only an explicit path is trimmed; a blank one falls back to the projects root, with
        // "Default" used when groupCode is null.
        string resolved = string.IsNullOrWhiteSpace(modelsPath)
            ? Path.Combine(storage.Value.GetProjectsPath(), groupCode ?? "Default", projectCode)
            : modelsPath.Trim();
        // Relative paths are refused before normalising, so the result never depends on the
        // process working directory.
        if (!Path.IsPathFullyQualified(resolved)) throw new ArgumentException(ApiTexts.MastersPathMustBeAbsolute.Original());
        string full = Path.GetFullPath(resolved);
        RejectLinks(full);
        return full;
    }

    public static void ValidateFileName(string engine, string fileName)
    {
        // Refuses names the file system would treat differently: separators, invalid characters,
        // and trailing dots or spaces, so "part.sc." fails because TrimEnd changes it.
        if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
            fileName.Contains('/') || fileName.Contains('\\') || fileName.TrimEnd('.', ' ') != fileName)
            throw new ArgumentException(ApiTexts.NativeCadFileNameInvalid.Original());

        string extension = Path.GetExtension(fileName);
        // The engine is matched case-sensitively and any other engine fails, while extensions
        // ignore case, so "Part.SC" passes for SolidCraft.
        bool valid = engine switch
        {
            "SolidCraft" => extension.Equals(".sc", StringComparison.OrdinalIgnoreCase) ||
                extension.Equals(".solidcraft", StringComparison.OrdinalIgnoreCase),
            "Fusion" => extension.Equals(".f3d", StringComparison.OrdinalIgnoreCase),
            _ => false
        };
        if (!valid) throw new ArgumentException(ApiTexts.NativeCadExtension.Original());
    }

    public async Task<NativeCadMasterArchiveResult> ArchiveAsync(
        Stream input, string fileName, string engine, string modelsPath, CancellationToken cancellationToken)
    {
        ValidateFileName(engine, fileName);
        RejectLinks(modelsPath);
        Directory.CreateDirectory(modelsPath);

        string target = Path.GetFullPath(Path.Combine(modelsPath, fileName));
        RejectLinks(target);
        // The temporary file sits in the target folder, so the later File.Move renames it within
        // the same folder.
        string temporary = Path.Combine(modelsPath, $".native-master-{Guid.NewGuid():N}.tmp");

        try
        {
            // CreateNew fails rather than reuse a file if the random name already exists.
            await using (var output = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, FileOptions.Asynchronous))
            {
                byte[] buffer = new byte[81920];
                long total = 0;
                while (true)
                {
                    int read = await input.ReadAsync(buffer, cancellationToken);
                    if (read == 0) break;
                    total += read;
                    // The check runs before the write, so at most MaximumBytes are written; the
                    // partial temporary file is removed in the finally block.
                    if (total > MaximumBytes) throw new ArgumentException(ApiTexts.NativeCadTooLarge.Original());
                    await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                }
                if (total == 0) throw new ArgumentException(ApiTexts.NativeCadEmpty.Original());
                await output.FlushAsync(cancellationToken);
            }

            // Last cancellation point before the file becomes visible under its real name.
            cancellationToken.ThrowIfCancellationRequested();
            // An existing target is never replaced; an IOException while the target exists leads
            // to a content comparison, and any other move failure propagates.
            try { File.Move(temporary, target, overwrite: false); }
            catch (IOException) when (File.Exists(target))
            {
                RejectLinks(target);
                await using var source = File.OpenRead(temporary);
                await using var existing = File.OpenRead(target);
                byte[] left = await SHA256.HashDataAsync(source, cancellationToken);
                byte[] right = await SHA256.HashDataAsync(existing, cancellationToken);
                // The same length and SHA-256 hash count as success and return the normal result;
                // the duplicate temporary file is then deleted.
                if (source.Length != existing.Length || !CryptographicOperations.FixedTimeEquals(left, right))
                    throw new NativeCadMasterConflictException(ApiTexts.NativeCadMasterConflict.Original(fileName));
            }

            return new NativeCadMasterArchiveResult(target, modelsPath);
        }
        finally
        {
            // After a successful move the temporary name no longer exists, so this only removes
            // leftovers from failures or duplicates.
            if (File.Exists(temporary)) File.Delete(temporary);
        }
    }

    public async Task<NativeCadMasterArchiveResult?> ArchiveExistingAsync(
        string? masterPath, string engine, string destination, string? sourceModelsPath, CancellationToken cancellationToken)
    {
        // SolidWorks or a blank path yields null. A relative masterPath is resolved against
        // sourceModelsPath, or against destination when that is null.
        if (engine == "SolidWorks" || string.IsNullOrWhiteSpace(masterPath)) return null;
        string source = Path.IsPathFullyQualified(masterPath)
            ? Path.GetFullPath(masterPath)
            : Path.GetFullPath(Path.Combine(sourceModelsPath ?? destination, masterPath));
        if (Directory.Exists(source)) throw new ArgumentException(ApiTexts.NativeCadNotRegularFile.Original());
        // A missing source yields null rather than an error.
        if (!File.Exists(source)) return null;

        RejectLinks(source);
        await using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, FileOptions.Asynchronous);
        // The file keeps its own name, and ArchiveAsync checks it again against the engine.
        return await ArchiveAsync(input, Path.GetFileName(source), engine, destination, cancellationToken);
    }

    private static void RejectLinks(string path)
    {
        // Walks up to the root, where GetDirectoryName returns null and ends the loop; parts that
        // do not exist yet are skipped, so a target still to be created passes.
        string current = Path.GetFullPath(path);
        while (!string.IsNullOrEmpty(current))
        {
            if (File.Exists(current) || Directory.Exists(current))
            {
                FileAttributes attributes = File.GetAttributes(current);
                if ((attributes & FileAttributes.ReparsePoint) != 0)
                    throw new ArgumentException(ApiTexts.NativeCadLinked.Original());
            }
            current = Path.GetDirectoryName(current)!;
        }
    }
}
