using System.Text.Json;

namespace SyviRa.Api.Services;

/// <summary>
/// A model's dependency inventory: the file "&lt;model&gt;.syvira-dependencies.json" beside it, a JSON
/// array of the files the model references. The export reads it (ProjectPackageService.ExportState);
/// the import writes it back for the unpacked models.
/// </summary>
public static class DependencyFileInventory
{
    public const string Suffix = ".syvira-dependencies.json";

    /// <summary>
    /// Writes the inventory of the packaged model (a package path under targetRoot) listing its
    /// dependencies (package paths too) relative to modelsRoot, the folder the project's paths are
    /// read against. A path that leaves targetRoot is refused.
    /// </summary>
    public static void RestoreInventory(string model, IEnumerable<string> dependencies, string modelsRoot, string targetRoot)
    {
        var root = Path.GetFullPath(targetRoot);
        string Inside(string path)
        {
            var full = Path.GetFullPath(Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar)));
            if (!full.StartsWith(Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new InvalidDataException("Dependency inventory path outside the project: " + path);
            return full;
        }
        var modelPath = Inside(model);
        var listed = dependencies.Select(d => Path.GetRelativePath(Path.GetFullPath(modelsRoot), Inside(d))).ToArray();
        File.WriteAllText(modelPath + Suffix, JsonSerializer.Serialize(listed));
    }
}
