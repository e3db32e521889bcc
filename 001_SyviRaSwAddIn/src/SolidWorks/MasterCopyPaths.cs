/*
 * Maps each source path reported for a master to a destination in the folder of the requested
 * destination, and checks whether the non-master sources already sit at their mapped destinations.
 * Create turns the sources into full paths and assigns each distinct source once, in sorted order,
 * so the result does not depend on input order. It then projects that mapping back onto the
 * original order, so repeated inputs share one destination. ReferencesAreInPlace takes the
 * parallel arrays that Create produces.
 */
namespace SyviRa.SwAddIn.SolidWorks;

using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Computes the destination paths, inside the project folder, of a master and its external references.
/// The main document always maps to the requested destination path. References whose file names
/// collide get a suffix derived from the hash of their source path.
/// </summary>
internal static class MasterCopyPaths
{
    /// <summary>
    /// True only when the arrays are non-empty and equally long, at least one source resolves to
    /// the master path, and every other source resolves to the same full path as its destination
    /// (case-insensitive); the master's own entry is not compared.
    /// </summary>
    public static bool ReferencesAreInPlace(string[] sources, string[] destinations, string sourcePath)
    {
        if (sources.Length == 0 || sources.Length != destinations.Length) return false;

        var comparer = StringComparer.OrdinalIgnoreCase;
        var masterPath = Path.GetFullPath(sourcePath);
        var mainFound = false;
        for (var i = 0; i < sources.Length; i++)
        {
            var fullSourcePath = Path.GetFullPath(sources[i]);
            if (comparer.Equals(fullSourcePath, masterPath))
            {
                mainFound = true;
                continue;
            }

            if (!comparer.Equals(fullSourcePath, Path.GetFullPath(destinations[i]))) return false;
        }

        return mainFound;
    }

    public static string[] Create(string[] sources, string sourcePath, string destPath)
    {
        var comparer = StringComparer.OrdinalIgnoreCase;
        var mainPath = Path.GetFullPath(sourcePath);
        var folder = Path.GetDirectoryName(destPath);
        // Full paths in input order are kept for the final projection, while duplicates collapse
        // case-insensitively so each file gets one mapping entry.
        var orderedSources = sources.Select(Path.GetFullPath).ToArray();
        var uniqueSources = orderedSources.Distinct(comparer).ToArray();
        var countsByFileName = uniqueSources.GroupBy(Path.GetFileName, comparer)
            .ToDictionary(g => g.Key, g => g.Count(), comparer);
        // Every plain folder-plus-file-name target and destPath are reserved up front, so a hashed
        // name can never take a path that a non-colliding reference or the master will use.
        var reserved = new HashSet<string>(
            uniqueSources.Select(p => Path.Combine(folder!, Path.GetFileName(p))), comparer) { destPath };
        var mapping = new Dictionary<string, string>(comparer);

        foreach (var uniqueSource in uniqueSources.OrderBy(p => p, comparer))
        {
            var fileName = Path.GetFileName(uniqueSource);
            var copyPath = Path.Combine(folder!, fileName);
            if (comparer.Equals(uniqueSource, mainPath))
            {
                copyPath = destPath;
            }
            else if (countsByFileName[fileName] > 1 || comparer.Equals(copyPath, destPath))
            {
                // Reached when distinct sources share a file name (C:\A\bolt.sldprt and
                // C:\B\bolt.sldprt give a count of 2) or a reference would land on the master's
                // destination; the suffix is the first 12 hex characters of SHA-256 over the
                // upper-cased full path, so it is stable and case-insensitive like the comparer.
                var suffix = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(uniqueSource.ToUpperInvariant())))[..12];
                var baseName = Path.GetFileNameWithoutExtension(uniqueSource);
                var extension = Path.GetExtension(uniqueSource);
                copyPath = Path.Combine(folder!, $"{baseName}_{suffix}{extension}");
                // If the hashed name is already reserved, _2, _3 and so on are tried until Add
                // succeeds, and that Add reserves the path for later sources.
                for (var n = 2; !reserved.Add(copyPath); n++)
                {
                    copyPath = Path.Combine(folder!, $"{baseName}_{suffix}_{n}{extension}");
                }
            }

            mapping.Add(uniqueSource, copyPath);
        }

        // Every lookup succeeds because the mapping keys are these same full paths under the same
        // comparer.
        return orderedSources.Select(p => mapping[p]).ToArray();
    }
}
