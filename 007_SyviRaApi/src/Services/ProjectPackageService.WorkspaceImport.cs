/*
 * Imports a zipped project package into an existing workspace group and returns the saved project.
 * ImportAsync checks every archive entry and the project.json manifest, validates the CAD engine
 * settings against the package version, and checks whether destination folders already exist. It
 * then gives the project and its child rows fresh ids and resolves package-relative paths against
 * four storage roots. Only after all of that does it extract files and save rows inside one
 * database transaction. If that last phase fails, it deletes the roots it created and rethrows.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using SyviRa.Api.Configuration;
using SyviRa.Api.Localization;
using SyviRa.Core.Cad;
using SyviRa.Core.Entities;
using SyviRa.Core.Operations;
using SyviRa.Infrastructure.Data;

namespace SyviRa.Api.Services;

public sealed partial class ProjectPackageService(WorkspaceContext db, IWorkspaceStorage storage)
{
	/// <summary>
	/// Web defaults give camelCase, case-insensitive property matching. Only the manifest read uses
	/// these options; the CAD configuration reads below build plain web options of their own.
	/// </summary>
	private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, ReferenceHandler = ReferenceHandler.IgnoreCycles };
	/// <summary>
	/// 1024^4 bytes, or 1 TiB. This caps the sum of the uncompressed Length of all file entries.
	/// </summary>
	private const long MaxBytes = 1024L * 1024 * 1024 * 1024;

	/// <summary>
	/// Every package problem surfaces as InvalidDataException. When code is given and not blank, it
	/// replaces both the packaged project code and the project folder name.
	/// </summary>
	public async ValueTask<Project> ImportAsync(Stream input, Guid userId, string? code, Guid groupId, CancellationToken ct)
	{
		// The group is checked before the archive is read, so the later SingleAsync lookup of its
		// Code is expected to find exactly one row.
		if (!await db.Groups.AnyAsync(g => g.Id == groupId, ct)) throw new InvalidDataException(ApiTexts.DestinationWorkspaceNotFound.Original());
		// leaveOpen is true, so disposing the archive leaves the caller's stream open.
		using var zip = new ZipArchive(input, ZipArchiveMode.Read, true);
		// Keys compare case-insensitively, so "a.txt" and "A.txt" count as one path and are
		// rejected as duplicates.
		var entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
		var total = 0L;
		foreach (var entry in zip.Entries)
		{
			// The trailing slash is trimmed so directory entries pass the same path check as files
			// before they are skipped.
			ValidatePath(entry.FullName.TrimEnd('/'));
			if (entry.FullName.EndsWith('/')) continue;
			// These names are reserved because the import itself writes ".syvira-sources.json"
			// and "<model>.syvira-dependencies.json" into the models folder. A packaged copy
			// would collide with them or replace them.
			if (Path.GetFileName(entry.FullName).StartsWith(".syvira-", StringComparison.OrdinalIgnoreCase) || entry.FullName.EndsWith(".syvira-dependencies.json", StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(ApiTexts.PackageReservedMetadataPath.Original());
			if (!entries.TryAdd(entry.FullName, entry)) throw new InvalidDataException(ApiTexts.PackageDuplicateEntry.Original());
			// checked makes an overflowing sum throw OverflowException rather than wrap past the
			// limit.
			total = checked(total + entry.Length);
			if (total > MaxBytes || entries.Count > 20000) throw new InvalidDataException(ApiTexts.PackageExtractionLimits.Original());
			// The prefix test is case-sensitive, so "Models/x" is rejected here even though the
			// dictionary itself ignores case.
			if (entry.FullName != "project.json" && !new[] { "models/", "documents/", "bundle/", "icon/" }.Any(entry.FullName.StartsWith)) throw new InvalidDataException(ApiTexts.PackageUnknownDirectory.Original());
			// [7..] strips the 7 characters of "bundle/" before asking BundleSource whether the
			// entry is a source file.
			if (entry.FullName.StartsWith("bundle/") && BundleSource.IsSourceEntry(entry.FullName[7..])) throw new InvalidDataException(ApiTexts.PackageSourcesNotImportable.Original());
		}
		// The manifest may be at most 16 MiB uncompressed.
		if (!entries.TryGetValue("project.json", out var manifestEntry) || manifestEntry.Length > 16 * 1024 * 1024) throw new InvalidDataException(ApiTexts.PackageManifestMissing.Original());
		await using var manifest = manifestEntry.Open();
		var package = await JsonSerializer.DeserializeAsync<Package>(manifest, Json, ct);
		if (package == null) throw new InvalidDataException(ApiTexts.PackageManifestInvalid.Original());
		if (package.Format != "syvira-project" || package.Version is not (1 or 2 or 3 or 4 or 5)) throw new InvalidDataException(ApiTexts.PackageVersionUnsupported.Original());
		// Each collection must be present even when empty, because the steps below iterate them
		// without null checks.
		if (package.Variables == null || package.Models == null || package.Rules == null || package.Replacements == null || package.Dimensions == null || package.Features == null || package.Properties == null || package.Drawings == null || package.Formats == null || package.Templates == null || package.Tables == null || package.TableAssignments == null || package.ModelSources == null || package.Dependencies == null) throw new InvalidDataException(ApiTexts.PackageManifestIncomplete.Original());
		if (package.Dependencies.Values.Any(paths => paths == null)) throw new InvalidDataException(ApiTexts.PackageInvalidDependencies.Original());
		package.ModelSources = new Dictionary<string, string>(package.ModelSources, StringComparer.OrdinalIgnoreCase);
		// A null element in any list would break the id remapping and inserts below, so it is
		// rejected up front.
		if (new IEnumerable<object>[] { package.Variables, package.Models, package.Rules, package.Replacements, package.Dimensions, package.Features, package.Properties, package.Drawings, package.Formats, package.Templates, package.Tables }.Any(list => list.Cast<object?>().Any(item => item == null))) throw new InvalidDataException(ApiTexts.PackageNullEntity.Original());
		// Operation options exist only from version 2 on.
		if (package.Version == 1 && package.Features.Any(f => f.OperationOptionsJson != null)) throw new InvalidDataException(ApiTexts.PackageOperationOptionsVersion.Original());
		foreach (var feature in package.Features)
			try
			{
				// Options are parsed and then written back through Serialize, so the stored JSON
				// is the validator's form. Any ArgumentException from parsing or from the two
				// checks below is rethrown as InvalidDataException.
				var options = OperationOptionsValidator.Deserialize(feature.OperationOptionsJson);
				if (options != null && feature.FeatureType != "HoleWzd") throw new ArgumentException(ApiTexts.OperationOptionsRequireHoleWizard.Original());
				// A parameter alias may not equal the feature's Alias or SwName, compared ignoring
				// case.
				if (options != null && options.Parameters.Any(p => string.Equals(p.Alias, feature.Alias, StringComparison.OrdinalIgnoreCase) || string.Equals(p.Alias, feature.SwName, StringComparison.OrdinalIgnoreCase))) throw new ArgumentException(ApiTexts.OperationAliasesMustDiffer.Original());
				feature.OperationOptionsJson = OperationOptionsValidator.Serialize(options);
			}
			catch (ArgumentException exception) { throw new InvalidDataException(ApiTexts.PackageInvalidOperationOptions.Original(), exception); }
		var project = package.Project ?? throw new InvalidDataException(ApiTexts.PackageProjectMissing.Original());
		// ValidateCadProject has already rejected malformed or blank configuration JSON, so the
		// Parse call below runs on text known to deserialize.
		ValidateCadProject(project);
		using (var cadDocument = JsonDocument.Parse(project.CadConfigurationsJson))
		{
			// Packages before version 4 must carry an empty configuration object, "{}".
			if (package.Version < 4 && cadDocument.RootElement.EnumerateObject().Any()) throw new InvalidDataException(ApiTexts.PackageEngineConfigurationsVersion.Original());
		}
		var configurations = CadEngineConfigurations.Read(project);
		// Fusion document sets are rejected before version 5, whether they appear in the
		// configurations returned by Read or in the raw JSON.
		if (package.Version < 5 && (configurations.Values.Any(p => p.FusionDocumentSets.Count > 0) || JsonSerializer.Deserialize<Dictionary<string, CadEngineConfiguration>>(project.CadConfigurationsJson, new(JsonSerializerDefaults.Web))!.Values.Any(p => p.FusionDocumentSets.Count > 0))) throw new InvalidDataException(ApiTexts.PackageFusionCloudVersion.Original());
		// Engines other than SolidWorks need version 3 or later.
		if (project.CadEngine != "SolidWorks" && package.Version < 3) throw new InvalidDataException(ApiTexts.PackageNativeCadVersion.Original());
		project.Code = string.IsNullOrWhiteSpace(code) ? project.Code : code.Trim();
		// The code is 1 to 50 characters, begins with a letter or digit, and may then contain "_"
		// or "-". For example, "P-01" passes and "-P01" fails.
		if (!Regex.IsMatch(project.Code, "^[A-Za-z0-9][A-Za-z0-9_-]{0,49}$")) throw new InvalidDataException(ApiTexts.InvalidProjectCode.Original());
		ValidatePath(project.Code);
		if (string.IsNullOrWhiteSpace(project.Name) || project.Name.Length > 200) throw new InvalidDataException(ApiTexts.PackageInvalidProjectName.Original());
		// Codes must be unique across all projects, not only within the destination group.
		if (await db.Projects.AnyAsync(p => p.Code == project.Code, ct)) throw new InvalidDataException(ApiTexts.PackageProjectExists.Original(project.Code));
		var id = Guid.NewGuid();
		// ResetProject clears IconUrl, so it is kept here and restored, then rewritten to an
		// uploads URL further down.
		var iconUrl = project.IconUrl;
		ResetProject(project, id, userId, groupId);
		project.IconUrl = iconUrl;
		var workspace = await db.Groups.Where(g => g.Id == groupId).Select(g => g.Code).SingleAsync(ct);
		ValidatePath(workspace);
		if (workspace.Contains('/')) throw new InvalidDataException(ApiTexts.PackageInvalidWorkspaceFolder.Original());
		if (package.FolderName is not null) { ValidatePath(package.FolderName); if (package.FolderName.Contains('/')) throw new InvalidDataException(ApiTexts.PackageInvalidProjectFolder.Original()); }
		// An explicit code wins, then the packaged FolderName, then the project code. With code
		// "X" and FolderName "Old", files go to "<workspace>/X".
		var folderName = !string.IsNullOrWhiteSpace(code) ? project.Code : package.FolderName ?? project.Code;
		ValidatePath(folderName);
		if (folderName.Contains('/')) throw new InvalidDataException(ApiTexts.PackageInvalidProjectFolder.Original());
		// documents and icon sit under the new id, models under workspace and folder, and bundle
		// under the project code.
		var modelsRoot = Path.Combine(storage.GetProjectsPath(), workspace, folderName);
		var documentsRoot = Path.Combine(storage.GetDocumentsPath(), "imported", id.ToString("N"));
		var bundleRoot = Path.Combine(storage.GetBundlesPath(), project.Code);
		var iconRoot = Path.Combine(storage.GetUploadsPath(), "projects", id.ToString("N"));
		var roots = new Dictionary<string, string> { ["models"] = modelsRoot, ["documents"] = documentsRoot, ["bundle"] = bundleRoot, ["icon"] = iconRoot };
		var replacedPrefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// A section with entries may only target a folder that does not yet exist. The one
		// exception is the bundle folder, which is accepted when its files match the package byte
		// for byte and is then reused without extraction.
		foreach (var (prefix, root) in roots)
		{
			if (!entries.Keys.Any(p => p.StartsWith($"{prefix}/")) || !Directory.Exists(root)) continue;
			if (prefix != "bundle") throw new InvalidDataException(ApiTexts.PackageDestinationExists.Original(root));
			var manifestBundle = entries.Where(p => p.Key.StartsWith("bundle/")).ToDictionary(p => p.Key[7..], p => p.Value, StringComparer.OrdinalIgnoreCase);
			var existing = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// An explicit stack walks the tree. The "src" folder directly under the root is not
			// pushed, so its contents play no part in the comparison.
			var folders = new Stack<string>(); folders.Push(root);
			while (folders.TryPop(out var folder))
			{
				// Folders or files that are reparse points, such as symbolic links or junctions,
				// stop the import.
				if ((File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException(ApiTexts.PackageExistingLinkedFolder.Original(folder));
				foreach (var file in Directory.EnumerateFiles(folder))
				{
					if ((File.GetAttributes(file) & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException(ApiTexts.PackageExistingLinkedFile.Original(file));
					existing.Add(Path.GetRelativePath(root, file).Replace('\\', '/'), file);
				}
				foreach (var directory in Directory.EnumerateDirectories(folder))
					if (folder != root || !Path.GetFileName(directory).Equals("src", StringComparison.OrdinalIgnoreCase)) folders.Push(directory);
			}
			// The names must form the same set, ignoring case. Each pair is then compared first by
			// length, then by SHA-256 hash.
			var same = manifestBundle.Keys.ToHashSet(StringComparer.OrdinalIgnoreCase).SetEquals(existing.Keys);
			if (same) foreach (var (key, value) in manifestBundle)
				await using (var left = File.OpenRead(existing[key]))
				{
					// A length mismatch ends the comparison without hashing either stream.
					if (left.Length != value.Length) { same = false; break; }
					await using var right = value.Open();
					var hash = await SHA256.HashDataAsync(left, ct); if (!hash.AsSpan().SequenceEqual(await SHA256.HashDataAsync(right, ct))) { same = false; break; }
				}
			if (!same) throw new InvalidDataException(ApiTexts.PackageDifferentConfigurator.Original(root));
			replacedPrefixes.Add(prefix);
		}
		// ToArray snapshots the entries so the dictionary can be updated inside the loop. Master
		// paths become absolute paths under modelsRoot, and blank ones become null.
		foreach (var (engine, configuration) in configurations.ToArray()) configurations[engine] = configuration with
		{
			MasterPath = string.IsNullOrWhiteSpace(configuration.MasterPath) ? null : RemapPackagePath("models", configuration.MasterPath),
			AssemblyMasterPath = string.IsNullOrWhiteSpace(configuration.AssemblyMasterPath) ? null : RemapPackagePath("models", configuration.AssemblyMasterPath)
		};
		// The project's own engine settings are copied onto the project before all configurations
		// are written back.
		CadEngineConfigurations.Apply(project, configurations[project.CadEngine]);
		CadEngineConfigurations.Write(project, configurations);
		var ids = new Dictionary<Guid, Guid>();
		// The same old id always maps to the same new id, which keeps cross-references intact. For
		// example, a dimension whose CapturedModelId equals a model's old Id receives that model's
		// new Id, whichever of the two is visited first.
		Guid Remap(Guid old)
		{
			if (!ids.TryGetValue(old, out var value)) ids.Add(old, value = Guid.NewGuid());
			return value;
		}
		foreach (var variable in package.Variables) { variable.Id = Remap(variable.Id); variable.ProjectId = id; }
		// RemapPackagePath is called here only for its containment check; RelativePath is stored
		// unchanged.
		foreach (var model in package.Models) { RemapPackagePath("models", model.RelativePath); model.Id = Remap(model.Id); model.ProjectId = id; model.CreatedBy = userId; }
		foreach (var dimension in package.Dimensions) { dimension.Id = Remap(dimension.Id); dimension.CapturedModelId = Remap(dimension.CapturedModelId); dimension.CreatedBy = userId; }
		foreach (var feature in package.Features) { feature.Id = Remap(feature.Id); feature.CapturedModelId = Remap(feature.CapturedModelId); feature.CreatedBy = userId; }
		foreach (var property in package.Properties) { property.Id = Remap(property.Id); property.CapturedModelId = Remap(property.CapturedModelId); property.CreatedBy = userId; }
		foreach (var drawing in package.Drawings) { RemapPackagePath("models", drawing.RelativePath); drawing.Id = Remap(drawing.Id); drawing.CapturedModelId = Remap(drawing.CapturedModelId); drawing.CreatedBy = userId; }
		foreach (var format in package.Formats) { format.Id = Remap(format.Id); format.CapturedModelId = Remap(format.CapturedModelId); format.CreatedBy = userId; }
		foreach (var rule in package.Rules) { rule.Id = Remap(rule.Id); rule.ProjectId = id; rule.CapturedDimensionId = Remap(rule.CapturedDimensionId); }
		foreach (var replacement in package.Replacements)
		{
			// PathsJson holds a JSON string array, and each path in it must resolve inside the
			// models root.
			foreach (var path in JsonSerializer.Deserialize<string[]>(replacement.PathsJson) ?? Array.Empty<string>()) RemapPackagePath("models", path);
			replacement.Id = Remap(replacement.Id); replacement.ProjectId = id; replacement.CreatedBy = userId;
		}
		foreach (var template in package.Templates)
		{
			template.Id = Remap(template.Id); template.CreatedBy = userId;
			// On a name clash, the name is cut to 130 characters and gets a suffix. For example,
			// "Offer" in project "P1" becomes "Offer [P1-3f2a9c1b]", using the first 8 hex digits
			// of the new id.
			if (await db.DocumentTemplates.AnyAsync(t => t.Name == template.Name, ct)) template.Name = template.Name[..Math.Min(template.Name.Length, 130)] + $" [{project.Code}-{template.Id.ToString("N")[..8]}]";
			// [10..] removes "documents/". The stored path then becomes the absolute file path
			// under documentsRoot.
			if (template.DocxFilePath != null) { if (!template.DocxFilePath.StartsWith("documents/")) throw new InvalidDataException(ApiTexts.PackageInvalidTemplatePath.Original()); template.DocxFilePath = RemapPackagePath("documents", template.DocxFilePath[10..]); }
		}
		var newTables = new List<LookupTable>();
		var tableMap = new Dictionary<int, LookupTable>();
		// The rules are: at most 100 assignments; aliases non-blank, at most 100 characters, not
		// ".", "..", or "assignments", and free of slashes; any write right requires read; trimmed
		// aliases unique ignoring case; and one assignment per table id.
		if (package.TableAssignments.Count > 100 || package.TableAssignments.Any(a => a == null || string.IsNullOrWhiteSpace(a.Alias) || a.Alias.Length > 100 || a.Alias.Trim() is "." or ".." || string.Equals(a.Alias.Trim(), "assignments", StringComparison.OrdinalIgnoreCase) || a.Alias.Contains('/') || a.Alias.Contains('\\') || (!a.CanRead && (a.CanUpdate || a.CanInsert || a.CanDelete))) || package.TableAssignments.Select(a => a.Alias.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() != package.TableAssignments.Count || package.TableAssignments.Select(a => a.LookupTableId).Distinct().Count() != package.TableAssignments.Count) throw new InvalidDataException(ApiTexts.PackageInvalidTableAssignments.Original());
		foreach (var table in package.Tables)
		{
			var oldId = table.Id;
			// Tables are matched by name within the group. A match with identical DataJson is
			// reused, and different data is a conflict.
			var existing = await db.LookupTables.AsNoTracking().SingleOrDefaultAsync(t => t.GroupId == groupId && t.Name == table.Name, ct);
			if (existing != null && existing.DataJson != table.DataJson) throw new InvalidDataException(ApiTexts.PackageTableConflict.Original(table.Name));
			if (existing == null)
			{
				// Resetting Id lets the database assign one. That new value only exists after the
				// first SaveChangesAsync, which is why assignments are added after it.
				table.Id = default;
				table.GroupId = groupId;
				newTables.Add(table);
			}
			// tableMap maps each packaged table id to the reused or new entity, so two tables
			// sharing an old id are rejected.
			if (!tableMap.TryAdd(oldId, existing ?? table)) throw new InvalidDataException(ApiTexts.PackageDuplicateTable.Original());
		}
		if (package.TableAssignments.Any(a => !tableMap.ContainsKey(a.LookupTableId))) throw new InvalidDataException(ApiTexts.PackageMissingAssignedTable.Original());
		project.ModelsPath = package.Models.Count > 0 || entries.Keys.Any(p => p.StartsWith("models/")) ? modelsRoot : null;
		var outputFolder = package.OutputFolder ?? "Output";
		// "." places output in the models root itself. It skips ValidatePath, which rejects ".".
		if (outputFolder != ".") ValidatePath(outputFolder);
		project.OutputPath = Path.GetFullPath(Path.Combine(modelsRoot, outputFolder));
		// Keys ignore case, so "bundle/INDEX.HTML" also enables the bundle URL.
		project.BundleUrl = entries.ContainsKey("bundle/index.html") ? $"/bundles/{project.Code}/index.html" : null;
		if (entries.Keys.Any(p => p.StartsWith("bundle/")) && project.BundleUrl == null) throw new InvalidDataException(ApiTexts.PackageConfiguratorIndexMissing.Original());
		if (project.IconUrl != null)
		{
			// [5..] removes "icon/". The path is checked inside iconRoot and then served under
			// /uploads/projects/<id>.
			if (!project.IconUrl.StartsWith("icon/")) throw new InvalidDataException(ApiTexts.PackageInvalidIconPath.Original());
			RemapPackagePath("icon", project.IconUrl[5..]);
			project.IconUrl = $"/uploads/projects/{id:N}/{project.IconUrl[5..]}";
		}
		// Source and dependency paths are checked here, before any file is written.
		foreach (var source in package.ModelSources.Values)
			RemapPackagePath("models", source);
		foreach (var (model, paths) in package.Dependencies)
		{
			RemapPackagePath("models", model);
			foreach (var dependency in paths)
				RemapPackagePath("models", dependency);
		}
		// Only section roots created by this import are recorded, and they are deleted if a later
		// step fails.
		var createdDirectories = new List<string>();
		// If disposed without a commit, the transaction is rolled back.
		await using var transaction = await db.Database.BeginTransactionAsync(ct);
		try
		{
			foreach (var (prefix, root) in roots)
			{
				if (replacedPrefixes.Contains(prefix)) continue;
				var files = entries.Where(p => p.Key.StartsWith($"{prefix}/")).ToArray();
				if (files.Length == 0) continue;
				Directory.CreateDirectory(root);
				createdDirectories.Add(root);
				foreach (var (path, zipEntry) in files)
				{
					var destination = Path.Combine(root, path[(prefix.Length + 1)..].Replace('/', Path.DirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
					await using var source = zipEntry.Open();
					// CreateNew throws if the file already exists, so two entries resolving to one
					// file fail here.
					await using var target = new FileStream(destination, FileMode.CreateNew);
					await source.CopyToAsync(target, ct);
				}
			}
			if (project.ModelsPath != null)
			{
				// Model sources are written with their package-relative paths. Each dependency
				// file sits beside its model, named "<absolute model
				// path>.syvira-dependencies.json", and lists absolute paths.
				await File.WriteAllTextAsync(Path.Combine(modelsRoot, ".syvira-sources.json"), JsonSerializer.Serialize(package.ModelSources), ct);
				foreach (var (model, paths) in package.Dependencies)
					await File.WriteAllTextAsync(RemapPackagePath("models", model) + ".syvira-dependencies.json", JsonSerializer.Serialize(paths.Select(p => RemapPackagePath("models", p))), ct);
			}
			db.Projects.Add(project);
			db.Variables.AddRange(package.Variables);
			db.CapturedModels.AddRange(package.Models);
			db.CapturedDimensions.AddRange(package.Dimensions);
			db.CapturedFeatures.AddRange(package.Features);
			db.CapturedCustomProperties.AddRange(package.Properties);
			db.CapturedDrawings.AddRange(package.Drawings);
			db.CapturedFileFormats.AddRange(package.Formats);
			db.DimensionRules.AddRange(package.Rules);
			db.CapturedReplacementModels.AddRange(package.Replacements);
			db.LookupTables.AddRange(newTables);
			db.DocumentTemplates.AddRange(package.Templates);
			db.ProjectDocumentTemplates.AddRange(package.Templates.Select(t => new ProjectDocumentTemplate { DocumentTemplateId = t.Id, ProjectId = id }));
			db.GroupProjectAccesses.Add(new GroupProjectAccess { GroupId = groupId, ProjectId = id });
			await db.SaveChangesAsync(ct);
			// tableMap now yields real ids for new tables, since they were assigned by the
			// previous save. The "with" copy sets the new project and group.
			db.ProjectTableAccesses.AddRange(package.TableAssignments.Select(a => a with { ProjectId = id, GroupId = groupId, LookupTableId = tableMap[a.LookupTableId].Id }));
			await db.SaveChangesAsync(ct);
			await transaction.CommitAsync(ct);
			return project;
		}
		catch
		{
			// Each created root is removed with all its contents; the exception then propagates
			// and the transaction rolls back on disposal.
			foreach (var directory in createdDirectories) Directory.Delete(directory, true);
			throw;
		}
		// Returns "" for null, or the input itself when it is only whitespace. Otherwise it
		// returns the absolute path under the section root. For example, with root "/p/ws/P1",
		// "parts/a.sldprt" becomes "/p/ws/P1/parts/a.sldprt". The root itself is refused because a
		// separator must follow it.
		string RemapPackagePath(string directory, string? path)
		{
			if (string.IsNullOrWhiteSpace(path)) return path ?? "";
			ValidatePath(path);
			var sectionRoot = Path.GetFullPath(roots[directory]);
			var fullPath = Path.GetFullPath(Path.Combine(sectionRoot, path.Replace('/', Path.DirectorySeparatorChar)));
			if (!fullPath.StartsWith(sectionRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(ApiTexts.InvalidPackagePath.Original());
			return fullPath;
		}
	}

	/// <summary>
	/// Gives the project its new identity and owner, clears connection settings and the token,
	/// turns off export flags and permissions, and empties paths and child collections. Package
	/// children are then added only from the package lists.
	/// </summary>
	private static void ResetProject(Project project, Guid id, Guid userId, Guid groupId)
	{
		project.Id = id; project.GroupId = groupId; project.OwnerId = userId; project.CreatedBy = project.ModifiedBy = userId; project.LastCapturingDate = project.ModificationDate = project.CreationDate = DateTimeOffset.UtcNow; project.CadConnectorVersion = project.WorkingDirectory = project.ApiBaseUrl = project.BearerToken = null; project.IsVisible = true;
		project.ExportFusionThumbnails = project.ExportYekubomThumbnails = project.AllowReplacementRules = project.AllowDownloadModel = project.AllowUploadModel = project.AllowCreateDocument = project.AllowEditTemplate = project.Confidential = false; project.ModelsPath = project.OutputPath = project.BundleUrl = project.IconUrl = null; project.Variables = []; project.CapturedModels = []; project.LookupTables = []; project.DocumentTemplates = [];
		project.Metadata ??= ""; project.LastMasterModelToSql ??= "";
	}

	private static void ValidateCadProject(Project project)
	{
		project.CadEngine = project.CadEngine.Trim();
		if (!CadEngineConfigurations.IsKnown(project.CadEngine)) throw new InvalidDataException(ApiTexts.InvalidCadEngine.Original());
		var options = CadEngineConfigurations.DefaultOptions();
		// The JSON is capped at 1 MiB. The sharing values, enum, and save option must also be
		// within the allowed sets.
		if (project.CadConfigurationsJson.Length > 1024 * 1024 || project.AdHocDataSharingModeValue is not (0 or 1 or 2) || project.AdHocDataSharingInUse is not (0 or 1) || !Enum.IsDefined(project.ConfigurationsMustHaveSameFeaturesValue) || !options.SaveOptions.Contains(project.SaveOption) || string.IsNullOrWhiteSpace(project.CadConfigurationsJson)) throw new InvalidDataException(ApiTexts.InvalidCadConfigurationJson.Original());
		Dictionary<string, CadEngineConfiguration>? configurations;
		// A malformed document becomes InvalidDataException, the same error as a failed field
		// check.
		try { configurations = JsonSerializer.Deserialize<Dictionary<string, CadEngineConfiguration>>(project.CadConfigurationsJson, new(JsonSerializerDefaults.Web)); }
		catch (JsonException exception) { throw new InvalidDataException(ApiTexts.InvalidCadConfigurationJson.Original(), exception); }
		// Every key must be a known engine. Master paths must end in an allowed model extension,
		// Fusion needs flags and a workspace of 0 or 1, and the project's own engine must be
		// present unless the set is empty, as it is in packages before version 4.
		if (configurations == null || configurations.Any(p => !CadEngineConfigurations.IsKnown(p.Key) || p.Value == null || p.Value.DataLocationMode is < 0 or > 3 || !string.IsNullOrWhiteSpace(p.Value.MasterPath) && !options.ModelFileTypeFilter.Any(t => p.Value.MasterPath.EndsWith("." + t.TrimStart('*', '.'), StringComparison.OrdinalIgnoreCase)) || !string.IsNullOrWhiteSpace(p.Value.AssemblyMasterPath) && !options.ModelFileTypeFilter.Any(t => p.Value.AssemblyMasterPath.EndsWith("." + t.TrimStart('*', '.'), StringComparison.OrdinalIgnoreCase)) || (p.Key == CadEngineConfigurations.Fusion && (string.IsNullOrWhiteSpace(p.Value.FusionFlags) || p.Value.FusionWorkspace is not (0 or 1)))) || configurations.Count > 0 && !configurations.ContainsKey(project.CadEngine)) throw new InvalidDataException(ApiTexts.InvalidCadConfigurationJson.Original());
	}

	/// <summary>
	/// Rejects ".", "..", rooted paths, backslashes, and invalid file name characters other than
	/// "/". It also rejects "../" or "/." anywhere, so "a/.b" and "a/.." both fail while a leading
	/// ".b" passes.
	/// </summary>
	private static void ValidatePath(string value)
	{
		if (value is "." or ".." || Path.IsPathRooted(value) || value.Contains('\\') || value.Contains("../") || value.Contains("/.") || Path.GetInvalidFileNameChars().Any(c => c != '/' && value.Contains(c))) throw new InvalidDataException(ApiTexts.InvalidPackagePath.Original());
	}
	/// <summary>
	/// Shape of project.json. Every list or map left null is treated as an incomplete manifest.
	/// </summary>
	private sealed class Package
	{
		public string Format { get; set; } = "";
		public int Version { get; set; }
		public Project? Project { get; set; }
		public string? FolderName { get; set; }
		public List<Variable>? Variables { get; set; }
		public List<CapturedModel>? Models { get; set; }
		public List<CapturedDimension>? Dimensions { get; set; }
		public List<CapturedFeature>? Features { get; set; }
		public List<CapturedCustomProperty>? Properties { get; set; }
		public List<CapturedDrawing>? Drawings { get; set; }
		public List<CapturedFileFormat>? Formats { get; set; }
		public List<DimensionRule>? Rules { get; set; }
		public List<CapturedReplacementModel>? Replacements { get; set; }
		public List<DocumentTemplate>? Templates { get; set; }
		public List<LookupTable>? Tables { get; set; }
		public List<ProjectTableAccess>? TableAssignments { get; set; }
		public string? OutputFolder { get; set; }
		public Dictionary<string, string>? ModelSources { get; set; }
		public Dictionary<string, string[]>? Dependencies { get; set; }
	}
}
