using System.Text.Json;
using SyviRa.Api.Localization;
using SyviRa.Core.Entities;

namespace SyviRa.Api.Services;

// The helpers ExportAsync (ProjectPackageService.Export.cs) calls on its state: which captured models and
// drawings go into the package, and how files, models and their dependencies are packed.
public sealed partial class ProjectPackageService
{
    private sealed partial class ExportState
    {
        /// <summary>A captured path is read against the project's models folder unless it is rooted.</summary>
        public string ResolveCapturedPath(string path) =>
            Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(modelsRoot, path));

        public bool IsCurrentMaster(CapturedModel model) =>
            model.IsMaster && File.Exists(ResolveCapturedPath(model.RelativePath));

        /// <summary>
        /// A non-master output whose file is gone is left out when nothing was captured on it and a
        /// current master of its type makes it again.
        /// </summary>
        public bool IsExcludedModel(CapturedModel model) =>
            !model.IsMaster && !authoredModelIds.Contains(model.Id) && currentMasterTypes.Contains(model.DocumentType)
            && !File.Exists(ResolveCapturedPath(model.RelativePath));

        /// <summary>With a drawing master, a drawing whose file is gone is an output it makes again.</summary>
        public bool IsExcludedDrawing(CapturedDrawing drawing) =>
            !File.Exists(ResolveCapturedPath(drawing.RelativePath));

        public void AddFile(string source, string target)
        {
            source = Path.GetFullPath(source);
            if (!File.Exists(source)) throw new InvalidDataException(ApiTexts.PackageMissingProjectFile.Original(source));
            if ((File.GetAttributes(source) & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException(ApiTexts.PackageLinkedFiles.Original(source));
            if (files.TryGetValue(target, out var existing) && !existing.Equals(source, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(ApiTexts.PackageConflictingPath.Original(target));
            files[target] = source;
            sourcePaths[source] = target;
        }

        /// <summary>
        /// Packs every file under root (the import writes the .syvira- metadata files itself), leaving
        /// out the top-level folder skipChild.
        /// </summary>
        public void AddDirectory(string root, string prefix, string? skipChild)
        {
            if (!Directory.Exists(root)) throw new InvalidDataException(ApiTexts.PackageMissingDirectory.Original(root));
            var pending = new Stack<string>([root]);
            while (pending.TryPop(out var directory))
            {
                if ((File.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0)
                    throw new InvalidDataException(ApiTexts.PackageLinkedDirectories.Original(directory));
                foreach (var file in Directory.EnumerateFiles(directory))
                    if (!Path.GetFileName(file).StartsWith(".syvira-", StringComparison.OrdinalIgnoreCase)
                        && !file.EndsWith(DependencyFileInventory.Suffix, StringComparison.OrdinalIgnoreCase))
                        AddFile(file, prefix + "/" + Path.GetRelativePath(root, file).Replace('\\', '/'));
                foreach (var child in Directory.EnumerateDirectories(directory))
                    if (directory != root || skipChild == null || !Path.GetFileName(child).Equals(skipChild, StringComparison.OrdinalIgnoreCase))
                        pending.Push(child);
            }
        }

        /// <summary>
        /// Packs a model and returns its entry name (models/...). Its dependencies come from the
        /// prepared map or from its dependency inventory beside it, and are packed too; a file
        /// outside the models folder goes under models/external/N/.
        /// </summary>
        public string AddModel(string path, bool requireInventory)
        {
            var absolute = ResolveCapturedPath(path);
            // A model already visited keeps its entry, which also ends dependency cycles.
            if (!visitedModels.Add(absolute)) return sourcePaths[absolute];
            if (!sourcePaths.TryGetValue(absolute, out var target))
            {
                target = "models/external/" + sourcePaths.Count + "/" + Path.GetFileName(absolute);
                AddFile(absolute, target);
            }
            var inventoryPath = absolute + DependencyFileInventory.Suffix;
            if (requireInventory && prepared.TryGetValue(absolute, out var direct))
                data.Dependencies[target[7..]] = direct.Select(p => AddModel(LocateDependency(p, absolute), false)[7..]).ToArray();
            else if (requireInventory && File.Exists(inventoryPath))
            {
                if (File.GetLastWriteTimeUtc(inventoryPath) < File.GetLastWriteTimeUtc(absolute))
                    throw new InvalidDataException(ApiTexts.PackageDependenciesSaveFile.Original(absolute));
                data.Dependencies[target[7..]] = (JsonSerializer.Deserialize<string[]>(File.ReadAllText(inventoryPath))
                        ?? throw new InvalidDataException(ApiTexts.PackageInvalidModelDependencies.Original()))
                    .Select(p => AddModel(LocateDependency(p, absolute), false)[7..]).ToArray();
            }
            else if (requireInventory) throw new InvalidDataException(ApiTexts.PackageDependenciesOpenCapture.Original(absolute));
            return target;
        }

        public string PackReplacementPath(string path) => AddModel(path, true)[7..];

        /// <summary>
        /// Finds the file a dependency names: its known source, the path itself, a file of that name
        /// beside the referring model, or the one packed or captured file of that name.
        /// </summary>
        private string LocateDependency(string dependency, string referringFile)
        {
            var absolute = ResolveCapturedPath(dependency);
            string? source = null;
            if (knownSources.TryGetValue(absolute, out var capturedRelative))
            {
                ValidatePath(capturedRelative);
                var captured = Path.GetFullPath(Path.Combine(modelsRoot, capturedRelative));
                if (File.Exists(captured)) source = captured;
            }
            if (source == null && File.Exists(absolute)) return absolute;
            var sibling = Path.Combine(Path.GetDirectoryName(referringFile)!, Path.GetFileName(absolute));
            if (source == null && File.Exists(sibling)) source = sibling;
            if (source == null)
            {
                var matches = files.Values.Concat(capturedPaths)
                    .Where(p => Path.GetFileName(p).Equals(Path.GetFileName(absolute), StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                if (matches.Length > 1) throw new InvalidDataException(ApiTexts.PackageAmbiguousDependency.Original(dependency));
                if (matches.Length == 1) source = matches[0];
            }
            if (source == null) throw new InvalidDataException(ApiTexts.PackageDependencyNotFound.Original(dependency));
            relocatedSources[absolute] = source;
            return source;
        }
    }
}
