/*
 * Exports one project as a zip package written to a caller-supplied stream. ExportAsync loads the
 * project and its related rows without tracking, prunes excluded models and drawings, and checks
 * that every captured file exists on disk. It then collects the files to ship into ExportState,
 * rewriting stored paths to package-relative entry names as it goes. The method enforces size and
 * count limits, then writes every collected file plus a project.json entry. ExportState carries
 * the shared data between steps, and its helper methods read and fill the same dictionaries, so
 * their call order matters.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.Localization;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
namespace SyviRa.Api.Services;
public sealed partial class ProjectPackageService
{
    /// <summary>
    /// Throws KeyNotFoundException for an unknown id and InvalidDataException when files are
    /// missing or package limits are exceeded. Nothing is written to output before every check has
    /// passed.
    /// </summary>
    public async Task ExportAsync(Guid id, Stream output, CancellationToken ct)
    {
        var state = new ExportState { service = this, id = id };
        // Entities are loaded without tracking, so the in-place rewrites of RelativePath, IconUrl
        // and similar fields below are not change-tracked by this context.
        state.project = await db.Projects.AsNoTracking().SingleOrDefaultAsync(p => p.Id == id, ct)
            ?? throw new KeyNotFoundException(ApiTexts.ProjectNotFound.Original());
        ValidateCadProject(state.project);
        var configurations = CadEngineConfigurations.Read(state.project);

        state.data = new Package
        {
            Project = state.project,
            Variables = await db.Variables.AsNoTracking().Where(v => v.ProjectId == id).ToListAsync(ct),
            Models = await db.CapturedModels.AsNoTracking().Where(m => m.ProjectId == id).ToListAsync(ct),
            Rules = await db.DimensionRules.AsNoTracking().Where(r => r.ProjectId == id).ToListAsync(ct),
            Replacements = await db.CapturedReplacementModels.AsNoTracking().Where(r => r.ProjectId == id).ToListAsync(ct),
            Tables = await db.LookupTables.AsNoTracking()
                .Where(t => t.GroupId == state.project.GroupId || db.ProjectTableAccesses.Any(a => a.ProjectId == id && a.LookupTableId == t.Id))
                .ToListAsync(ct),
            TableAssignments = await db.ProjectTableAccesses.AsNoTracking().Where(a => a.ProjectId == id).ToListAsync(ct),
        };

        state.modelIds = state.data.Models.Select(m => m.Id).ToArray();
        // These five queries depend on modelIds, so they must run after the models are loaded.
        state.data.Dimensions = await db.CapturedDimensions.AsNoTracking().Where(d => state.modelIds.Contains(d.CapturedModelId)).ToListAsync(ct);
        state.data.Features = await db.CapturedFeatures.AsNoTracking().Where(d => state.modelIds.Contains(d.CapturedModelId)).ToListAsync(ct);
        // Version 5 is chosen when any engine configuration has at least one Fusion document set,
        // otherwise 4.
        state.data.Version = configurations.Values.Any(p => p.FusionDocumentSets.Count > 0) ? 5 : 4;
        state.data.Properties = await db.CapturedCustomProperties.AsNoTracking().Where(d => state.modelIds.Contains(d.CapturedModelId)).ToListAsync(ct);
        state.data.Drawings = await db.CapturedDrawings.AsNoTracking().Where(d => state.modelIds.Contains(d.CapturedModelId)).ToListAsync(ct);
        state.data.Formats = await db.CapturedFileFormats.AsNoTracking().Where(d => state.modelIds.Contains(d.CapturedModelId)).ToListAsync(ct);

        state.selected = await db.ProjectDocumentTemplates.Where(t => t.ProjectId == id).Select(t => t.DocumentTemplateId).ToListAsync(ct);
        // With no per-project selection, all active templates are exported. Otherwise exactly the
        // selected ones are exported, whether active or not.
        state.data.Templates = await db.DocumentTemplates.AsNoTracking()
            .Where(t => state.selected.Count == 0 ? t.IsActive : state.selected.Contains(t.Id))
            .ToListAsync(ct);

        state.modelsRoot = Path.GetFullPath(state.project.ModelsPath ?? storage.GetProjectModelsPath(state.project.Code));
        state.data.FolderName = Path.GetFileName(Path.TrimEndingDirectorySeparator(state.modelsRoot));
        if (!string.IsNullOrWhiteSpace(state.project.OutputPath))
        {
            var outputPath = Path.GetFullPath(state.project.OutputPath);
            var relativeOutput = Path.GetRelativePath(state.modelsRoot, outputPath).Replace('\\', '/');
            // The output folder is kept only when it equals or lies inside the models root. For
            // example, root C:\p\models with output C:\p\models\out gives "out", while C:\p\out
            // gives "../out" and is dropped.
            if (relativeOutput == "." || !Path.IsPathRooted(relativeOutput) && !relativeOutput.StartsWith(".."))
            {
                state.data.OutputFolder = relativeOutput;
            }
        }

        // Collects ids of models referenced by any captured dimension, feature, property, drawing
        // or format, before any pruning.
        state.authoredModelIds = state.data.Dimensions.Select(d => d.CapturedModelId)
            .Concat(state.data.Features.Select(f => f.CapturedModelId))
            .Concat(state.data.Properties.Select(p => p.CapturedModelId))
            .Concat(state.data.Drawings.Select(d => d.CapturedModelId))
            .Concat(state.data.Formats.Select(f => f.CapturedModelId))
            .ToHashSet();
        // Master document types are computed before RemoveAll, from the unpruned model list.
        state.currentMasterTypes = state.data.Models.Where(state.IsCurrentMaster).Select(m => m.DocumentType).ToHashSet(StringComparer.OrdinalIgnoreCase);
        state.data.Models.RemoveAll(state.IsExcludedModel);
        // Drawings are pruned only when a current master has the Drawing document type.
        if (state.currentMasterTypes.Contains("Drawing"))
        {
            state.data.Drawings.RemoveAll(state.IsExcludedDrawing);
        }

        // Paths come from models, drawings and every replacement's JSON path list. They are
        // resolved and deduplicated ignoring case, so "A.prt" and "a.PRT" count once.
        state.capturedPaths = state.data.Models.Select(m => m.RelativePath)
            .Concat(state.data.Drawings.Select(d => d.RelativePath))
            .Concat(state.data.Replacements.SelectMany(r => JsonSerializer.Deserialize<string[]>(r.PathsJson) ?? Array.Empty<string>()))
            .Select(state.ResolveCapturedPath)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        foreach (var path in state.capturedPaths)
        {
            if (!File.Exists(path))
            {
                throw new InvalidDataException(ApiTexts.PackageProjectFileNotFound.Original(path));
            }
        }

        // A file is stale when its .syvira-dependencies.json sidecar is missing or older than the
        // file itself.
        var stale = state.capturedPaths
            .Where(p => !File.Exists(p + ".syvira-dependencies.json") || File.GetLastWriteTimeUtc(p + ".syvira-dependencies.json") < File.GetLastWriteTimeUtc(p))
            .ToArray();
        // Preparation runs only when something is stale and a preparation service exists;
        // otherwise prepared is empty.
        if (stale.Length != 0 && preparation != null)
        {
            state.prepared = await preparation.PrepareAsync(stale, ct);
        }
        else
        {
            state.prepared = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        }

        state.files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        state.sourcePaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(state.modelsRoot))
        {
            // Every file under the models root is added beneath the "models" entry prefix.
            state.AddDirectory(state.modelsRoot, "models", null);
        }

        var sourcesFile = Path.Combine(state.modelsRoot, ".syvira-sources.json");
        var knownSources = !File.Exists(sourcesFile)
            ? new Dictionary<string, string>()
            : JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(sourcesFile)) ?? new Dictionary<string, string>();
        // Re-keyed to ignore case so lookups match the other dictionaries.
        state.knownSources = new Dictionary<string, string>(knownSources, StringComparer.OrdinalIgnoreCase);
        state.relocatedSources = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        state.visitedModels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var (engine, configuration) in configurations.ToArray())
        {
            // AddModel returns an entry name. Substring(7) drops its first seven characters, the
            // length of "models/", which leaves a path relative to the models folder.
            configurations[engine] = configuration with
            {
                MasterPath = string.IsNullOrWhiteSpace(configuration.MasterPath) ? null : state.AddModel(configuration.MasterPath, engine == "SolidWorks").Substring(7),
                AssemblyMasterPath = string.IsNullOrWhiteSpace(configuration.AssemblyMasterPath) ? null : state.AddModel(configuration.AssemblyMasterPath, false).Substring(7)
            };
        }

        // Applies the active engine's configuration to the project, then writes the full set of
        // rewritten configurations back.
        CadEngineConfigurations.Apply(state.project, configurations[state.project.CadEngine]);
        CadEngineConfigurations.Write(state.project, configurations);

        // Each model and drawing path is rewritten in place to its packaged relative path.
        foreach (var model in state.data.Models)
        {
            model.RelativePath = state.AddModel(model.RelativePath, true).Substring(7);
        }

        foreach (var drawing in state.data.Drawings)
        {
            drawing.RelativePath = state.AddModel(drawing.RelativePath, true).Substring(7);
        }

        foreach (var replacement in state.data.Replacements)
        {
            var paths = JsonSerializer.Deserialize<string[]>(replacement.PathsJson) ?? Array.Empty<string>();
            replacement.PathsJson = JsonSerializer.Serialize<IEnumerable<string>>(paths.Select(state.PackReplacementPath));
        }

        foreach (var template in state.data.Templates.Where(t => t.DocxFilePath != null))
        {
            var templatePath = template.DocxFilePath;
            if (!Path.IsPathRooted(templatePath))
            {
                templatePath = Path.Combine(storage.GetDocumentsPath(), templatePath);
            }

            // Entries are named by template id plus the original extension, for example
            // documents/{id}.docx, so templates with equal file names do not collide.
            var entryName = "documents/" + template.Id.ToString() + Path.GetExtension(templatePath);
            state.AddFile(templatePath, entryName);
            template.DocxFilePath = entryName;
        }

        if (!string.IsNullOrEmpty(state.project.BundleUrl))
        {
            state.AddDirectory(Path.Combine(storage.GetBundlesPath(), state.project.Code), "bundle", "src");
            // A bundled configurator is only valid when it packages an index.html at its root.
            if (!state.files.ContainsKey("bundle/index.html"))
            {
                throw new InvalidDataException(ApiTexts.PackageConfiguratorIndexMissing.Original());
            }
        }

        if (!string.IsNullOrEmpty(state.project.IconUrl))
        {
            if (!state.project.IconUrl.StartsWith("/uploads/projects/", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(ApiTexts.PackageIconNotLocal.Original());
            }

            // For example, "/uploads/projects/abc/logo.png" becomes "abc/logo.png", is packed as
            // "icon/logo.png", and the project then points at that entry.
            var iconPath = state.project.IconUrl.Substring("/uploads/projects/".Length);
            ValidatePath(iconPath);
            var iconName = Path.GetFileName(iconPath);
            state.AddFile(Path.Combine(storage.GetUploadsPath(), "projects", iconPath.Replace('/', Path.DirectorySeparatorChar)), "icon/" + iconName);
            state.project.IconUrl = "icon/" + iconName;
        }

        // Builds the source-to-model map from sourcePaths values that carry the models/ prefix.
        state.data.ModelSources = state.sourcePaths
            .Where(p => p.Value.StartsWith("models/"))
            .ToDictionary(p => p.Key, p => p.Value.Substring(7), StringComparer.OrdinalIgnoreCase);
        // Relocated sources point at their target's packaged path, overriding earlier entries for
        // the same key.
        foreach (var (source, target) in state.relocatedSources)
        {
            state.data.ModelSources[source] = state.sourcePaths[target].Substring(7);
        }

        if (File.Exists(sourcesFile))
        {
            // Entries from the sources file win last, but only when their file was actually
            // packaged under models/.
            foreach (var (source, relativePath) in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(sourcesFile)) ?? new Dictionary<string, string>())
            {
                if (state.files.ContainsKey("models/" + relativePath))
                {
                    state.data.ModelSources[source] = relativePath;
                }
            }
        }

        // Runs after every path rewrite and just before serialization, so project.json reflects
        // both the rewritten paths and this call's changes.
        ResetProject(state.project, Guid.Empty, "", Guid.Empty);
        var json = JsonSerializer.SerializeToUtf8Bytes(state.data, Json);
        // Caps the manifest at 16 MiB and the archive at fewer than 20000 file entries.
        if (json.Length > 16777216 || state.files.Count >= 20000)
        {
            throw new InvalidDataException(ApiTexts.PackageLimits.Original());
        }

        // Sums the on-disk sizes of every source file plus the JSON; this happens before any
        // archive entry is created.
        if (state.files.Values.Sum(p => new FileInfo(p).Length) + json.Length > MaxBytes)
        {
            throw new InvalidDataException(ApiTexts.PackageTooLarge.Original());
        }

        // leaveOpen is true, so the caller's stream stays usable after the archive is disposed and
        // its directory is written.
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
        {
            foreach (var (entryName, sourcePath) in state.files)
            {
                await using var entryStream = archive.CreateEntry(entryName, CompressionLevel.Fastest).Open();
                await using var sourceStream = File.OpenRead(sourcePath);
                await sourceStream.CopyToAsync(entryStream, ct);
            }

            // project.json is written last, after all file entries.
            await using (var projectStream = archive.CreateEntry("project.json").Open())
            {
                await projectStream.WriteAsync(json, ct);
            }
        }
    }

    private sealed partial class ExportState
    {
        /// <summary>
        /// Per-export scratch state shared by ExportAsync and the helper methods that fill its
        /// collections.
        /// </summary>
        public ProjectPackageService service = null!;
        public Guid id;
        public Project project = null!;
        public Package data = null!;
        /// <summary>
        /// Ids of all loaded models, captured before exclusion, used to filter the child queries.
        /// </summary>
        public Guid[] modelIds = Array.Empty<Guid>();
        public List<Guid> selected = new();
        public string modelsRoot = "";
        public HashSet<Guid> authoredModelIds = new();
        public HashSet<string> currentMasterTypes = new();
        public string[] capturedPaths = Array.Empty<string>();
        /// <summary>
        /// Result of dependency preparation for stale files, keyed ignoring case; empty when
        /// nothing ran.
        /// </summary>
        public Dictionary<string, string[]> prepared = new();
        /// <summary>
        /// Maps archive entry name to absolute source path; the zip loop writes exactly these
        /// pairs.
        /// </summary>
        public Dictionary<string, string> files = new();
        /// <summary>
        /// Values are entry names; the ones starting with "models/" feed ModelSources.
        /// </summary>
        public Dictionary<string, string> sourcePaths = new();
        public Dictionary<string, string> knownSources = new();
        /// <summary>
        /// Maps a source key to a target key whose packaged path is looked up in sourcePaths.
        /// </summary>
        public Dictionary<string, string> relocatedSources = new();
        public HashSet<string> visitedModels = new();
    }
}
