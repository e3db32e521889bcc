using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Api.Localization;
using SyviRa.Core.Cad;
using SyviRa.Core.Configuration;
using SyviRa.Core.Entities;
using SyviRa.Core.Enums;

namespace SyviRa.Api.Services;

public sealed partial class ProjectPackageService
{
    private readonly Infrastructure.Data.AppDbContext db;
    private readonly ProjectExportPreparation? preparation;
    public const long MaxBytes = 1024L * 1024L * 1024L;
    private readonly StorageOptions storage;
    public ProjectPackageService(Infrastructure.Data.AppDbContext db,IOptions<StorageOptions> options, ProjectExportPreparation? preparation=null) { this.db=db; this.preparation=preparation; storage=options.Value; }
    private static readonly JsonSerializerOptions Json = CreateJsonOptions();
    private static JsonSerializerOptions CreateJsonOptions()
    {
        var resolver = new DefaultJsonTypeInfoResolver();
        // Drops every property whose type, or one of whose generic arguments, is in the entity
        // namespace, so navigation properties are not written and the manifest holds flat rows
        // linked only by identifiers.
        resolver.Modifiers.Add(info => { if(info.Type.Namespace != typeof(Project).Namespace) return; foreach(var p in info.Properties.ToArray()) { if(p.PropertyType.Namespace != typeof(Project).Namespace && (!p.PropertyType.IsGenericType || !p.PropertyType.GetGenericArguments().Any(t=>t.Namespace==typeof(Project).Namespace))) continue; info.Properties.Remove(p); } });
        return new(){TypeInfoResolver=resolver,WriteIndented=true};
    }
    public sealed class Package
    {
        public string? FolderName { get; set; }
        public string? OutputFolder { get; set; }
        public string Format { get; set; } = "syvira-project";
        public int Version { get; set; } = 1;
        public Project Project { get; set; } = new();
        public List<Variable> Variables { get; set; }=[];
        public List<CapturedModel> Models { get; set; }=[];
        public List<CapturedDimension> Dimensions { get; set; }=[];
        public List<CapturedFeature> Features { get; set; }=[];
        public List<CapturedCustomProperty> Properties { get; set; }=[];
        public List<CapturedDrawing> Drawings { get; set; }=[];
        public List<CapturedFileFormat> Formats { get; set; }=[];
        public List<DimensionRule> Rules { get; set; }=[];
        public List<CapturedReplacementModel> Replacements { get; set; } = [];
        public List<LookupTable> Tables { get; set; } = [];
        public List<ProjectTableAccess> TableAssignments { get; set; } = [];
        public List<DocumentTemplate> Templates { get; set; } = [];
        public Dictionary<string,string> ModelSources { get; set; } = [];
        public Dictionary<string,string[]> Dependencies { get; set; }=[];
    }
#if PACKAGE_EXPORT_FROM_PROJECT_FILES
    // Out of the build: this ExportAsync walks members Core lacks (Project.Files, Models, FilenameRule,
    // TableAccessEntries, DeletedAt ...); the built ExportAsync is the one in ProjectPackageService.Export.cs.
    public async Task ExportAsync(Guid id, Stream output, CancellationToken ct)
    {
        if(preparation is not null && !await preparation.TryPrepareAsync(id,ct)) throw new KeyNotFoundException(ApiTexts.ProjectNotFoundForExport.Original(id));
        var project=await db.Projects.Include(x=>x.Files).Include(x=>x.Models).ThenInclude(x=>x.Parameters).Include(x=>x.Models).ThenInclude(x=>x.Dimensions).Include(x=>x.Models).ThenInclude(x=>x.Features).Include(x=>x.Models).ThenInclude(x=>x.Properties).Include(x=>x.Models).ThenInclude(x=>x.FileFormats).Include(x=>x.Models).ThenInclude(x=>x.Drawings).Include(x=>x.Models).ThenInclude(x=>x.FilenameRule).ThenInclude(x=>x!.Items).Include(x=>x.Variables).Include(x=>x.TableAccessEntries).ThenInclude(x=>x.LookupTable).Include(x=>x.ProjectDocumentTemplates).ThenInclude(x=>x.DocumentTemplate).SingleOrDefaultAsync(x=>x.Id==id && x.DeletedAt==null,ct)??throw new KeyNotFoundException(ApiTexts.ProjectNotFound.Original(id));
        var modelsRoot=Path.GetFullPath(storage.ModelsRootPath);
        var modelIds=project.Models.Select(m=>m.Id).ToArray();
        var replacements=await db.CapturedReplacementModels.AsNoTracking().Where(r=>modelIds.Contains(r.OriginalCapturedModelId)).ToListAsync(ct);
        var authoredModelIds=(project.OutputFilenamePattern?.Contains("{ModelName}",StringComparison.OrdinalIgnoreCase)??false)?await db.ProjectFilenamePatternModelScopes.AsNoTracking().Where(s=>s.ProjectId==project.Id && s.LastResolvedAt!=null && s.LastModelName!=null).Select(s=>s.CapturedModelId).ToHashSetAsync(ct):[];
        var currentMasterTypes=project.Models.Where(m=>m.IsMaster).Select(m=>m.DocumentType).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var files=new Dictionary<string,string>(StringComparer.Ordinal);
        var sourcePaths=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
        foreach(var m in project.Models.Where(m=>m.IsMaster && File.Exists(Absolute(m.RelativePath))).OrderBy(m=>m.RelativePath,StringComparer.Ordinal).ThenBy(m=>m.DocumentType,StringComparer.Ordinal)) AddFile(Absolute(m.RelativePath),"models/"+m.DocumentType+"/"+m.RelativePath.Replace('\\','/'));
        // Missing non-master outputs are tolerated only when their type has no current master or
        // they were named through a {ModelName} pattern scope; any other missing output, or any
        // missing drawing, stops the export.
        var missingUpdated=project.Models.Where(m=>!m.IsMaster && !authoredModelIds.Contains(m.Id) && currentMasterTypes.Contains(m.DocumentType) && !File.Exists(Absolute(m.RelativePath))).ToArray();
        var missingDrawings=project.Models.SelectMany(m=>m.Drawings).Where(d=>!File.Exists(Absolute(d.RelativePath))).ToArray();
        // The message lists at most 20 missing items so a large gap does not produce a huge error
        // text.
        if(missingUpdated.Length+missingDrawings.Length>0) throw new IOException(ApiTexts.PackageIncompleteArtifacts.Original(missingUpdated.Length,missingDrawings.Length,string.Join(", ",missingUpdated.Concat<object>(missingDrawings).Select(f=>f.ToString()!).Take(20).ToArray())));
        void AddFile(string source,string target)
        { source=Path.GetFullPath(source); if(!File.Exists(source)) throw new InvalidDataException(ApiTexts.PackageMissingProjectFile.Original(source)); if((File.GetAttributes(source)&FileAttributes.ReparsePoint)!=0) throw new InvalidDataException(ApiTexts.PackageLinkedFiles.Original(source)); if(files.TryGetValue(target,out var existing) && !existing.Equals(source,StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(ApiTexts.PackageConflictingPath.Original(target)); files[target]=source; sourcePaths[source]=target; }
        string Absolute(string path) => Path.GetFullPath(Path.IsPathRooted(path)?path:Path.Combine(modelsRoot,path));
        var knownSources=project.Files.Where(f=>f.IsActive && f.RepositoryPath.StartsWith("models/")).ToDictionary(f=>f.RepositoryPath,f=>f.RepositoryPath[7..],StringComparer.OrdinalIgnoreCase);
        var capturedPaths=project.Models.Select(m=>m.RelativePath).Concat(project.Models.SelectMany(m=>m.Drawings).Select(d=>d.RelativePath)).Concat(replacements.SelectMany(r=>JsonSerializer.Deserialize<string[]>(r.PathsJson)??[])).Where(p=>p!=null).Cast<string>().ToArray();
        var relocatedSources=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
        var visitedModels=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        void AddRoot(string root,string prefix,string? skipChild=null)
        { if(!Directory.Exists(root)) throw new InvalidDataException(ApiTexts.PackageMissingDirectory.Original(root)); var pending=new Stack<string>([root]); while(pending.TryPop(out var dir)) { if((File.GetAttributes(dir)&FileAttributes.ReparsePoint)!=0) throw new InvalidDataException(ApiTexts.PackageLinkedDirectories.Original(dir)); foreach(var f in Directory.EnumerateFiles(dir)) if(!Path.GetFileName(f).StartsWith(".syvira-",StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".syvira-dependencies.json",StringComparison.OrdinalIgnoreCase)) AddFile(f,prefix+"/"+Path.GetRelativePath(root,f).Replace('\\','/')); foreach(var d in Directory.EnumerateDirectories(dir)) if(dir!=root || skipChild==null || !Path.GetFileName(d).Equals(skipChild,StringComparison.OrdinalIgnoreCase)) pending.Push(d); } }
        var prepared=new Dictionary<string,string[]>(StringComparer.OrdinalIgnoreCase);
        var data=new Package{Project=project,
            Models=project.Models.OrderBy(m=>m.RelativePath).ThenBy(m=>m.DocumentType).ToList(),
            Dimensions=project.Models.SelectMany(m=>m.Dimensions).OrderBy(m=>m.CapturedModelId).ToList(),
            Features=project.Models.SelectMany(m=>m.Features).OrderBy(m=>m.CapturedModelId).ToList(),
            Properties=project.Models.SelectMany(m=>m.Properties).OrderBy(m=>m.CapturedModelId).ToList(),
            Drawings=project.Models.SelectMany(m=>m.Drawings).OrderBy(m=>m.CapturedModelId).ToList(),
            Formats=project.Models.SelectMany(m=>m.FileFormats).OrderBy(m=>m.CapturedModelId).ToList(),
            Variables=project.Variables.OrderBy(v=>v.Name).ToList(),
            Rules=project.Models.Where(m=>m.FilenameRule is not null).Select(m=>m.FilenameRule!).OrderBy(r=>r.CapturedModelId).ToList(),
            Replacements=replacements.OrderBy(r=>r.OriginalCapturedModelId).ToList(),
            Tables=project.TableAccessEntries.Select(a=>a.LookupTable).Distinct().ToList(),
            TableAssignments=project.TableAccessEntries.ToList(),
            Templates=project.ProjectDocumentTemplates.Select(p=>p.DocumentTemplate).Where(t=>t.DocxFilePath!=null).ToList()};
        string ProvisionalModel(string dependency,string referringFile)
        {
            var absolute=Absolute(dependency);
            string? source=null;
            // Captured relative paths are the package contract, while the current SOLIDWORKS path may have changed.
            if(knownSources.TryGetValue(absolute,out var capturedRelative)) { ValidatePath(capturedRelative); var captured=Path.GetFullPath(Path.Combine(modelsRoot,capturedRelative)); if(File.Exists(captured)) source=captured; }
            // With no captured copy, an existing absolute path is returned directly and not
            // recorded in relocatedSources.
            if(source==null && File.Exists(absolute)) return absolute;
            var sibling=Path.Combine(Path.GetDirectoryName(referringFile)!,Path.GetFileName(absolute));
            if(source==null && File.Exists(sibling)) source=sibling;
            if(source==null)
            { var relative=Path.GetFileName(absolute); var matches=files.Values.Concat(capturedPaths).Where(p=>Path.GetFileName(p).Equals(relative,StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(); if(matches.Length>1) throw new InvalidDataException(ApiTexts.PackageAmbiguousDependency.Original(dependency)); if(matches.Length==1) source=matches[0]; }
            if(source==null) throw new InvalidDataException(ApiTexts.PackageDependencyNotFound.Original(dependency));
            relocatedSources[absolute]=source;
            return source;
        }
        string Reference(string path, bool requireInventory = true)
        {
            var absolute=Absolute(path);
            // A path already visited returns its earlier target, which also ends dependency
            // cycles; sourcePaths always holds it because AddFile runs before any recursion.
            if(!visitedModels.Add(absolute)) return sourcePaths[absolute];
            // Files outside the known sources go under models/external/N/, where N is the count of
            // files already packed, so two external files with the same name get different
            // folders.
            if(!sourcePaths.TryGetValue(absolute,out var target)) { target="models/external/"+sourcePaths.Count+"/"+Path.GetFileName(absolute); AddFile(absolute,target); }
            var inventoryPath=absolute+".syvira-dependencies.json";
            // Only the first reference to a file reads its inventory; nested dependencies pass
            // false, so they are packed without their own lists, and a file first reached with
            // false never gets one later.
            if(requireInventory && prepared.TryGetValue(absolute,out var direct)) data.Dependencies[target[7..]]=direct.Select(p=>Reference(ProvisionalModel(p,absolute),false)[7..]).ToArray();
            else if(requireInventory && File.Exists(inventoryPath))
            { if(File.GetLastWriteTimeUtc(inventoryPath)<File.GetLastWriteTimeUtc(absolute)) throw new InvalidDataException(ApiTexts.PackageDependenciesSaveFile.Original(absolute)); data.Dependencies[target[7..]]=(JsonSerializer.Deserialize<string[]>(File.ReadAllText(inventoryPath))??throw new InvalidDataException(ApiTexts.PackageInvalidModelDependencies.Original())).Select(p=>Reference(ProvisionalModel(p,absolute),false)[7..]).ToArray(); }
            else if(requireInventory) throw new InvalidDataException(ApiTexts.PackageDependenciesOpenCapture.Original(absolute));
            return target;
        }
        string PackagePath(string p)=>Reference(p)[7..];
        // Stored paths are rewritten to package paths on the tracked entities themselves, so this
        // service's DbContext should not be saved after an export.
        // A missing non-master output got here only because the check above tolerates it, so it keeps
        // its stored path and is not packed.
        foreach(var m in data.Models.Where(m=>m.RelativePath!=null && (m.IsMaster || File.Exists(Absolute(m.RelativePath))))) m.RelativePath=PackagePath(m!.RelativePath!);
        foreach(var d in data.Drawings) d.RelativePath=PackagePath(d.RelativePath);
        foreach(var f in data.Formats.Where(f=>f.ReferencedPath!=null)) f.ReferencedPath=PackagePath(f.ReferencedPath!);
        foreach(var r in data.Replacements) r.PathsJson=JsonSerializer.Serialize((JsonSerializer.Deserialize<string[]>(r.PathsJson)??[]).Select(PackagePath).ToArray());
        // Templates are packed without an inventory; their path must exist now or the export
        // stops.
        foreach(var template in data.Templates) { var captured=Absolute(template.DocxFilePath!); if(!File.Exists(captured)) throw new InvalidDataException(ApiTexts.PackageDocumentTemplateMissing.Original(template.Id)); template.DocxFilePath=Reference(captured,false)[7..]; }
        AddRoot(Path.Combine(modelsRoot,storage.DrawingsRootPath),"drawings");
        // Recorded before the output folder walk so only files under models/ enter ModelSources.
        data.ModelSources=sourcePaths.Where(p=>p.Value.StartsWith("models/")).ToDictionary(p=>p.Key,p=>p.Value[7..]);
        // Include the project's own output folder directly, but stop recursion before drawings
        // and other nested artifact folders. They are captured explicitly above.
        AddRoot(Path.Combine(modelsRoot,project.OutputFolderName),"output",storage.DrawingsRootPath);
        // The limit covers the sum of raw file sizes before compression, so a package that passes
        // stays within the same bound checked on import.
        if(files.Values.Sum(p=>new FileInfo(p).Length)>MaxBytes) throw new InvalidDataException(ApiTexts.PackageSizeLimitExceeded.Original(MaxBytes/1048576));
        // leaveOpen is true so the caller keeps ownership of the output stream.
        using var archive=new ZipArchive(output,ZipArchiveMode.Create,true);
        await using(var entry=archive.CreateEntry("manifest.json").Open()) await JsonSerializer.SerializeAsync(entry,data,Json,ct);
        async Task Entry(string n,string path) { ct.ThrowIfCancellationRequested(); using var input=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read,1048576,FileOptions.SequentialScan); await using var e=archive.CreateEntry("bundle/"+n).Open(); await input.CopyToAsync(e,1048576,ct); }
        // Entries are ordered by source path then package path, so the same project gives the same
        // entry order.
        foreach(var f in files.OrderBy(p=>p.Value,StringComparer.OrdinalIgnoreCase).ThenBy(p=>p.Key,StringComparer.Ordinal)) await Entry(f.Key,f.Value);
    }
#endif
    private static void ValidateCadProject(Project project) { try { CadConfigurationValidator.ValidateProject(project,null,false); CadEngineConfigurations.Read(project); } catch(CadConfigurationException ex) { throw new InvalidDataException(ex.Message,ex); } }
    private static void ResetProject(Project project,Guid id,string user,Guid group) { project.Id=id; project.GroupId=group; project.CreatedBy=user; project.ModelsPath=null; project.OutputPath=null; project.Status=ProjectStatus.Draft; project.CreatedAt=project.UpdatedAt=DateTime.UtcNow; project.PublishedAt=null; project.PublishedCustomerName=null; project.PublishedDomain=null; project.PublishedReservationId=null; project.PublishedGrantAccountId=null; project.PublishedGrantInstallationId=null; project.PublishedGrantValidUntil=null; project.PublishedGrantSignature=null; }
    /// <summary>
    /// Package paths must be relative with forward slashes. Empty, dot and dot-dot segments,
    /// trailing dots or spaces, characters invalid on Windows, and reserved device names such as
    /// CON or COM1 are rejected, so no entry can escape its staging root.
    /// </summary>
    private static void ValidatePath(string path) { if(string.IsNullOrWhiteSpace(path)||path.Contains('\\')||path.StartsWith('/')||path.Split('/').Any(p=>p is ""or"."or".."||p.EndsWith('.') || p.EndsWith(' ') || p.IndexOfAny([':','*','?','"','<','>','|','\0']) >= 0 || System.Text.RegularExpressions.Regex.IsMatch(p,@"^(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9])($|\.)",System.Text.RegularExpressions.RegexOptions.IgnoreCase))) throw new InvalidDataException(ApiTexts.PackageUnsafePath.Original()); }
    public async Task<Project> ImportAsync(Stream input,Guid groupId,string? code,string userId,CancellationToken ct)
    {
        var id=Guid.NewGuid(); var modelsRoot=Path.GetFullPath(string.IsNullOrWhiteSpace(storage.ModelsRootPath)?storage.GetProjectsPath():storage.ModelsRootPath); var assembled=Path.Combine(string.IsNullOrWhiteSpace(storage.ProjectFilesRootPath)?modelsRoot:storage.ProjectFilesRootPath,id+".package.zip"); var staging=Path.Combine(modelsRoot,".import-"+id);
        // Non-seekable input cannot be checked up front, so the size is checked again after
        // copying.
        if(input.CanSeek && input.Length>MaxBytes) throw new InvalidDataException(ApiTexts.PackageTooLarge.Original(MaxBytes/1048576));
        // The whole upload is copied to disk first because ZipArchive in read mode needs a
        // seekable stream.
        Directory.CreateDirectory(staging); using var output=File.Create(assembled); await input.CopyToAsync(output,ct);
        if(output.Position>MaxBytes || new FileInfo(assembled).Length>MaxBytes) throw new InvalidDataException(ApiTexts.PackageTooLarge.Original(MaxBytes/1048576));
        output.Position=0; using var archive=new ZipArchive(output,ZipArchiveMode.Read,false);
        // Directory entries have an empty Name and are dropped. Keys ignore case, so two entries
        // differing only in case throw here.
        var archiveEntries=archive.Entries.Where(e=>!string.IsNullOrEmpty(e.Name)).ToDictionary(e=>e.FullName,e=>e,StringComparer.OrdinalIgnoreCase);
        foreach(var pair in archiveEntries) if(pair.Key.Length>4096 || pair.Key.Where(c=>char.IsControl(c)).Any()) throw new InvalidDataException(ApiTexts.PackageUnsafePath.Original());
        // The entries' unpacked sizes count against the same limit as the upload, however small they compress.
        if(archiveEntries.Values.Sum(e=>e.Length)>MaxBytes) throw new InvalidDataException(ApiTexts.PackageTooLarge.Original(MaxBytes/1048576));
        var manifestEntry=archiveEntries.GetValueOrDefault("project.json")??throw new InvalidDataException(ApiTexts.PackageManifestMissing.Original());
        // Caps the manifest at 128 MiB before parsing so a huge manifest fails without being read.
        if(manifestEntry.Length<0 || manifestEntry.Length>128L*1048576) throw new InvalidDataException(ApiTexts.PackageManifestMissing.Original(128));
        // Export writes property names in PascalCase; any top-level name starting otherwise is
        // listed and rejected instead of silently ignored.
        await using var manifestStream=manifestEntry.Open(); using var manifestJson=await JsonDocument.ParseAsync(manifestStream,cancellationToken:ct); var diagnostics=manifestJson.RootElement.EnumerateObject().Where(p=>!char.IsUpper(p.Name[0])).Select(p=>p.Name).ToArray();
        if(diagnostics.Length>0) throw new InvalidDataException(ApiTexts.PackageManifestInvalid.Original(string.Join(", ",diagnostics.Order().Take(20).ToArray())));
        var data=JsonSerializer.Deserialize<Package>(manifestJson,Json)??throw new InvalidDataException(ApiTexts.PackageManifestInvalid.Original());
        // Null list items or null dependency arrays would throw later with no clear message, so
        // they are rejected here.
        if(data.Dependencies.Values.Any(paths=>paths==null) || new System.Collections.IEnumerable[]{data.Variables,data.Models,data.Dimensions,data.Features,data.Properties,data.Drawings,data.Formats,data.Rules,data.Replacements,data.Tables,data.TableAssignments,data.Templates}.Any(list=>list.Cast<object>().Any(item=>item==null))) throw new InvalidDataException(ApiTexts.PackageManifestInvalid.Original());
        if(data.Format!="syvira-project" || data.Version is not (1 or 2 or 3 or 4 or 5)) throw new InvalidDataException(ApiTexts.PackageVersionUnsupported.Original());
        var entries=archiveEntries.Where(p=>p.Key!="project.json").ToDictionary(p=>p.Key,p=>p.Value,StringComparer.OrdinalIgnoreCase);
        var project=data.Project;
        if(!string.IsNullOrWhiteSpace(code)) project.Code=code.Trim();
        ValidatePath(project.Code); if(data.OutputFolder is not null && data.OutputFolder!=".") ValidatePath(data.OutputFolder);
        // Resetting before validation means the imported project is checked as a new draft in the
        // target group, with all publishing fields cleared.
        ResetProject(project,id,userId,groupId);
        ValidateCadProject(project);
        var ids=new Dictionary<Guid,Guid>(); Guid Id(Guid old)
        {
            // Each old identifier may be used once; an empty or repeated one would make Map
            // ambiguous.
            if(old==Guid.Empty || ids.ContainsKey(old)) throw new InvalidDataException(ApiTexts.PackageDuplicateIdentifier.Original());
            var result=Guid.NewGuid(); ids.Add(old,result); return result;
        }
        Guid Map(Guid old) => ids.TryGetValue(old,out var result)?result:throw new InvalidDataException(ApiTexts.PackageBrokenReference.Original());
        // Models (with their drawings and output) unpack into the staging folder, which becomes the
        // project's models folder; templates and the icon into folders of this import; the
        // configurator into the bundles folder unless a bundle of that code is already there.
        var roots=new Dictionary<string,string>{["models"]=staging,["documents"]=Path.Combine(storage.GetDocumentsPath(),"imported",id.ToString("N")),["icon"]=Path.Combine(storage.GetUploadsPath(),"projects",id.ToString("N"))};
        if(!Directory.Exists(Path.Combine(storage.GetBundlesPath(),project.Code))) roots["bundle"]=Path.Combine(storage.GetBundlesPath(),project.Code);
        // Every path from the manifest must name an entry that really exists in the bundle, so
        // manifest rows cannot point at files the package lacks.
        string Packaged(string prefix,string path) { ValidatePath(path); if(!entries.ContainsKey(prefix+"/"+path)) throw new InvalidDataException(ApiTexts.PackageMissingPackagedFile.Original(prefix+"/"+path)); return Path.Combine(roots[prefix],path.Replace('/',Path.DirectorySeparatorChar)); }
        string Stored(string path) => Path.GetRelativePath(staging,Packaged("models",path));
        // The export writes the engines' master paths relative to the package; they point into the
        // unpacked models again.
        var configurations=CadEngineConfigurations.Read(project);
        foreach(var (engine,c) in configurations.ToArray()) configurations[engine]=c with{MasterPath=string.IsNullOrWhiteSpace(c.MasterPath)?c.MasterPath:Packaged("models",c.MasterPath),AssemblyMasterPath=string.IsNullOrWhiteSpace(c.AssemblyMasterPath)?c.AssemblyMasterPath:Packaged("models",c.AssemblyMasterPath)};
        CadEngineConfigurations.Apply(project,configurations[project.CadEngine]); CadEngineConfigurations.Write(project,configurations);
        // Only the prefixes above are unpacked; other entries are ignored.
        foreach(var prefix in roots.Keys)
            foreach(var pair in entries.Where(p=>p.Key.StartsWith(prefix+"/")))
            {
                var target=Packaged(prefix,pair.Key[(prefix.Length+1)..]);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                await using var read=pair.Value.Open(); await using var write=File.Create(target); await read.CopyToAsync(write,ct);
            }
        if(data.ModelSources.Values.Any(p=>!entries.ContainsKey("models/"+p)))
            throw new InvalidDataException(ApiTexts.PackageUnsafePath.Original());
        // Models must be remapped before any row that refers to them, since Map throws for unknown
        // identifiers.
        foreach(var m in data.Models) { m.Id=Id(m.Id); m.ProjectId=id; if(m.RelativePath is not null) m.RelativePath=Stored(m.RelativePath); }
        foreach(var d in data.Dimensions) { d.Id=Id(d.Id); d.CapturedModelId=Map(d.CapturedModelId); }
        // Rows whose identifiers nobody refers to are reset to default so the database assigns new
        // keys.
        foreach(var f in data.Features) { f.Id=default; f.CapturedModelId=Map(f.CapturedModelId); }
        foreach(var p in data.Properties) { p.Id=default; p.CapturedModelId=Map(p.CapturedModelId); }
        foreach(var d in data.Drawings) { d.Id=default; d.CapturedModelId=Map(d.CapturedModelId); d.RelativePath=Stored(d.RelativePath); }
        foreach(var f in data.Formats) { f.Id=default; f.CapturedModelId=Map(f.CapturedModelId); }
        // Every dependency path must exist in the bundle before the inventory is written back into
        // staging.
        foreach(var item in data.Dependencies) { if(!entries.ContainsKey("models/"+item.Key)) throw new InvalidDataException(ApiTexts.PackageDependencyNotFound.Original(item.Key)); foreach(var dependency in item.Value) Packaged("models",dependency); try { DependencyFileInventory.RestoreInventory(item.Key,item.Value,staging,staging); } catch(InvalidDataException) { throw new InvalidDataException(ApiTexts.PackageInvalidDependencies.Original(item.Key)); } }
        // Rules point at dimensions, so dimensions must have been remapped above.
        foreach(var r in data.Rules) { r.Id=Id(r.Id); r.Project=project; r.CapturedDimensionId=Map(r.CapturedDimensionId); }
        foreach(var r in data.Replacements) { r.Id=default; r.ProjectId=id; r.PathsJson=JsonSerializer.Serialize((JsonSerializer.Deserialize<string[]>(r.PathsJson)??[]).Select(Stored).ToArray()); }
        foreach(var v in data.Variables) { v.Id=default; v.Project=project; }
        foreach(var template in data.Templates)
        {
            if(template.DocxFilePath is not null && !entries.ContainsKey(template.DocxFilePath)) throw new InvalidDataException(ApiTexts.PackageInvalidTemplatePath.Original(template.Id));
            template.Id=default; if(template.DocxFilePath is not null) template.DocxFilePath=Packaged("documents",template.DocxFilePath[10..]);
        }
        // An alias must be non-blank, at most 100 characters, not . or .., not "assignments", and
        // without slashes; any write permission requires read permission.
        foreach(var a in data.TableAssignments.Where(a=>a is null || string.IsNullOrWhiteSpace(a.Alias) || a.Alias.Length>100 || a.Alias.Trim() is "." or ".." || string.Equals(a.Alias.Trim(),"assignments",StringComparison.OrdinalIgnoreCase) || a.Alias.Contains('/') || a.Alias.Contains('\\') || (!a.CanRead && (a.CanUpdate || a.CanInsert || a.CanDelete)))) throw new InvalidDataException(ApiTexts.PackageInvalidTableAssignments.Original(a?.Alias ?? ""));
        var tableMap=new Dictionary<int,LookupTable>();
        // Table keys are reset so the database issues new ones; tableMap keeps old key to new
        // entity for the assignment rows.
        foreach(var table in data.Tables) { var old=table.Id; table.Id=0; table.GroupId=groupId; tableMap.Add(old,table); db.LookupTables.Add(table); }
        var missingTable=data.TableAssignments.FirstOrDefault(a=>!tableMap.ContainsKey(a.LookupTableId));
        if(missingTable is not null) throw new InvalidDataException(ApiTexts.PackageMissingAssignedTable.Original(missingTable.LookupTableId));
        project.ModelsPath=staging; project.OutputPath=data.OutputFolder is null?null:Path.GetFullPath(Path.Combine(staging,data.OutputFolder));
        project.BundleUrl=entries.ContainsKey("bundle/index.html")?"/bundles/"+project.Code+"/index.html":null;
        if(project.IconUrl?.StartsWith("icon/")==true) { Packaged("icon",project.IconUrl[5..]); project.IconUrl="/uploads/projects/"+id.ToString("N")+"/"+project.IconUrl[5..]; }
        await db.Projects.AddAsync(project,ct);
        db.AddRange(data.Variables); db.AddRange(data.Models); db.AddRange(data.Dimensions); db.AddRange(data.Features); db.AddRange(data.Properties); db.AddRange(data.Drawings); db.AddRange(data.Formats); db.AddRange(data.Rules); db.AddRange(data.Replacements); db.AddRange(data.Templates);
        // The first save gives templates and tables their new keys; the link rows below need them,
        // so they are added after it.
        await db.SaveChangesAsync(ct);
        db.AddRange(data.Templates.Select(t=>new ProjectDocumentTemplate{ProjectId=id,DocumentTemplateId=t.Id,CreatedAt=DateTime.UtcNow}));
        db.AddRange(data.TableAssignments.Select(a=>new ProjectTableAccess{ProjectId=id,LookupTableId=tableMap[a.LookupTableId].Id,Alias=a.Alias.Trim(),CanRead=a.CanRead,CanUpdate=a.CanUpdate,CanInsert=a.CanInsert,CanDelete=a.CanDelete,RecordOnGenerate=a.RecordOnGenerate,RecordCustomerColumn=a.RecordCustomerColumn,RecordLotColumn=a.RecordLotColumn,RecordOutputColumn=a.RecordOutputColumn,RecordDateColumn=a.RecordDateColumn}));
        await db.SaveChangesAsync(ct);
        return project;
    }
}
