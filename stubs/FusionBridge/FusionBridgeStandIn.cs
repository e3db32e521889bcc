// Stand-in for the FusionBridge add-in that runs inside Fusion, which is not available here. It speaks the contract
// the worker's FusionCadEngine states: at start it writes the connection descriptor {url, token} to --connection-file
// (default: LocalApplicationData/SyviRa/FusionBridge/connection.json, where the worker looks by default) and removes it
// when it stops; every request must carry "Authorization: Bearer <token>" (else 401); GET status answers {ready, busy};
// POST generate and POST catalog run one at a time, one sent while another runs is refused as busy (409), and a
// request it cannot do gets 400 with the reason. Its hub is the folder --documents: each subfolder is a project; the
// designs (.f3d) and drawings (.f2d) in them are documents in the SolidWorks stand-in's plain JSON form (NativeDocument),
// a drawing naming its design first among its References. Every document is at version 1. Folder and file ids are
// Fusion's URN forms ending in the document's path under the hub, base64url-encoded.
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SolidWorks.Interop.StandIn;
using SyviRa.Core.Cad;
using SyviRa.Stubs.NativeCad;

namespace SyviRa.Stubs.FusionBridge;

public static class FusionBridgeStandIn
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Builds the stand-in listening on <paramref name="url"/> (e.g. http://127.0.0.1:0); the caller starts it.</summary>
    public static WebApplication Create(string url, string documents, string connectionFile) =>
        Build(["--urls", url, "--documents", documents, "--connection-file", connectionFile]);

    /// <summary>dotnet run --project stubs/FusionBridge -- --urls http://127.0.0.1:5160 --documents &lt;folder&gt; [--connection-file &lt;path&gt;]</summary>
    public static void Main(string[] args) => Build(args).Run();

    private static WebApplication Build(string[] args)
    {
        // An empty builder reads no appsettings.json, so a host's Kestrel endpoints in the working directory never take its address.
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { Args = args });
        builder.Configuration.AddCommandLine(args);
        builder.WebHost.UseKestrelCore();
        builder.Services.AddRoutingCore();
        var app = builder.Build();

        var hub = new Hub(Path.GetFullPath(app.Configuration["documents"]
            ?? throw new InvalidOperationException("Name the hub's folder: --documents <folder>.")));
        var connectionFile = Path.GetFullPath(app.Configuration["connection-file"] ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyviRa", "FusionBridge", "connection.json"));
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        var command = new SemaphoreSlim(1, 1);

        app.Lifetime.ApplicationStarted.Register(() =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(connectionFile)!);
            File.WriteAllText(connectionFile, JsonSerializer.Serialize(new { url = app.Urls.First(), token }, Json));
        });
        app.Lifetime.ApplicationStopping.Register(() => File.Delete(connectionFile));

        app.Use(async (context, next) =>
        {
            if (context.Request.Headers.Authorization != "Bearer " + token)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("The request does not carry the bridge's token.");
                return;
            }

            await next(context);
        });
        app.MapGet("/status", () => Results.Json(new { ready = true, busy = command.CurrentCount == 0 }, Json));
        app.MapPost("/generate", (HttpContext context) => RunAsync<Generation>(context, command, hub.Generate));
        app.MapPost("/catalog", (HttpContext context) => RunAsync<FusionCatalogWork>(context, command, hub.Catalog));
        return app;
    }

    private static async Task RunAsync<T>(HttpContext context, SemaphoreSlim command, Func<T, object> run)
    {
        if (!command.Wait(0))
        {
            await Results.Text("Busy: another command is running.", statusCode: StatusCodes.Status409Conflict).ExecuteAsync(context);
            return;
        }

        IResult result;
        try
        {
            var request = await JsonSerializer.DeserializeAsync<T>(context.Request.Body, Json, context.RequestAborted)
                ?? throw new InvalidOperationException("The request is empty.");
            result = Results.Json(run(request), Json);
        }
        catch (Exception ex) when (ex is InvalidOperationException or JsonException or InvalidDataException or IOException)
        {
            result = Results.Text(ex.Message, statusCode: StatusCodes.Status400BadRequest);
        }
        finally
        {
            command.Release();
        }

        await result.ExecuteAsync(context);
    }

    /// <summary>The generate body: the worker's NativeCadGeneration, as much of it as the bridge reads.</summary>
    private sealed record Generation(
        string Target,
        string? MasterPath,
        string OutputDirectory,
        string BaseName,
        List<Parameter> Parameters,
        List<string> OutputFormats,
        bool GenerateNative,
        FusionDocumentSet? DocumentSet);

    private sealed record Parameter(string Name, double Value, string Unit);

    private sealed record OutputFile(string FileName, string FileType);

    private sealed class Hub(string root)
    {
        private const string FolderUrn = "urn:adsk.wipprod:fs.folder:co.";
        private const string FileUrn = "urn:adsk.wipprod:dm.lineage:";
        private const string StandIn = "Fusion bridge stand-in";
        private const int PageSize = 100;
        private static readonly Dictionary<string, string> Exports = new() { ["STEP"] = ".step", ["STL"] = ".stl" };
        private static readonly Dictionary<string, string> DrawingExports = new() { ["PDF"] = ".pdf", ["DWG"] = ".dwg" };

        private string HubId => "a." + Token(Path.GetFileName(root));

        public object Generate(Generation generation)
        {
            if (string.IsNullOrWhiteSpace(generation.BaseName) || generation.BaseName != Path.GetFileName(generation.BaseName)
                || !Path.IsPathRooted(generation.OutputDirectory))
            {
                throw new InvalidOperationException("The generation names no full output folder or no plain base name.");
            }

            var set = generation.DocumentSet;
            var drawingFormats = set?.DrawingOutputFormats ?? [];
            var format = generation.OutputFormats.FirstOrDefault(f => !Exports.ContainsKey(f))
                ?? drawingFormats.FirstOrDefault(f => !DrawingExports.ContainsKey(f));
            if (format is not null)
            {
                throw new InvalidOperationException($"Cannot export {format}: designs export STEP and STL, drawings PDF and DWG.");
            }

            var (source, model) = Design(set?.Design, generation.MasterPath);
            foreach (var parameter in generation.Parameters)
            {
                NativeDocument.Apply(model, parameter.Name, parameter.Value, parameter.Unit);
            }

            var drawings = (set?.Drawings ?? []).Select(drawing => drawing.OutputName is { Length: > 0 } name && name == Path.GetFileName(name)
                ? (Name: name, Document: Open(drawing.DataFileId, drawing.Version, ".f2d"))
                : throw new InvalidOperationException($"The drawing {drawing.DataFileId} has no plain output name.")).ToList();

            Directory.CreateDirectory(generation.OutputDirectory);
            var files = new List<OutputFile>();
            void Write(string fileName, string fileType, Action<string> write)
            {
                write(Path.Combine(generation.OutputDirectory, fileName));
                files.Add(new OutputFile(fileName, fileType));
            }

            if (generation.GenerateNative)
            {
                Write(generation.BaseName + ".f3d", "F3D", model.Save);
            }

            foreach (var export in generation.OutputFormats)
            {
                Write(generation.BaseName + Exports[export], export, path => NativeDocument.Export(StandIn, path, source, model));
            }

            foreach (var (name, (path, drawing)) in drawings)
            {
                foreach (var export in drawingFormats)
                {
                    Write($"{generation.BaseName}_{name}{DrawingExports[export]}", export,
                        target => NativeDocument.Export(StandIn, target, path, drawing, model));
                }
            }

            return new { files };
        }

        public object Catalog(FusionCatalogWork work)
        {
            var result = work.Operation switch
            {
                "Projects" => Page(Directory.EnumerateDirectories(root).Order(StringComparer.Ordinal).Select(folder => new FusionCatalogEntry
                {
                    Kind = "Project", Id = "a." + Token(Relative(folder)), Name = Path.GetFileName(folder), RootFolderId = FolderId(folder),
                }), work.Offset),
                "Folder" => Page(Folder(work.FolderId), work.Offset),
                "Resolve" => new FusionCatalogResult { DocumentSet = Resolve(work.Target, work.DrawingIds) },
                "Parameters" => Parameters(Design(work.Design, work.MasterPath).Document),
                _ => throw new InvalidOperationException($"Unknown catalog operation '{work.Operation}'."),
            };
            return new { hubId = HubId, hubName = Path.GetFileName(root), result };
        }

        private static FusionCatalogResult Page(IEnumerable<FusionCatalogEntry> entries, int offset)
        {
            var page = entries.Skip(offset).Take(PageSize + 1).ToList();
            return new FusionCatalogResult
            {
                Entries = page.Take(PageSize).ToList(),
                NextOffset = page.Count > PageSize ? offset + PageSize : null,
            };
        }

        /// <summary>A folder's subfolders, then its drawings.</summary>
        private IEnumerable<FusionCatalogEntry> Folder(string? folderId)
        {
            var folder = Find(folderId, FolderUrn, folder: true);
            return Directory.EnumerateDirectories(folder).Order(StringComparer.Ordinal)
                .Select(sub => new FusionCatalogEntry { Kind = "Folder", Id = FolderId(sub), Name = Path.GetFileName(sub) })
                .Concat(Directory.EnumerateFiles(folder, "*.f2d").Order(StringComparer.Ordinal).Select(file => new FusionCatalogEntry
                {
                    Kind = "Drawing", Id = FileUrn + Token(Relative(file)), Name = Path.GetFileNameWithoutExtension(file), Version = 1,
                }))
                .ToList();
        }

        /// <summary>The document set of the chosen drawings: the one design they show, each drawing, the design's folder.</summary>
        private FusionDocumentSet Resolve(string? target, List<string>? drawingIds)
        {
            if (target is not ("Part" or "Assembly") || drawingIds is not { Count: > 0 })
            {
                throw new InvalidOperationException("Resolve takes a Part or Assembly target and the drawings chosen.");
            }

            var drawings = drawingIds.Select(id => Open(id, 1, ".f2d").Path).ToList();
            var designs = drawings.Select(drawing => DesignOf(drawing)).Distinct().ToList();
            if (designs.Count != 1)
            {
                throw new InvalidOperationException("The drawings chosen show different designs.");
            }

            var outputNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return new FusionDocumentSet
            {
                Target = target,
                Design = new FusionDocumentReference
                {
                    DataFileId = FileUrn + Token(Relative(designs[0])), Version = 1, Name = Path.GetFileNameWithoutExtension(designs[0]),
                },
                Drawings = drawings.Select(drawing => new FusionDrawingMaster
                {
                    DataFileId = FileUrn + Token(Relative(drawing)), Version = 1, Name = Path.GetFileNameWithoutExtension(drawing),
                    OutputName = OutputName(Path.GetFileNameWithoutExtension(drawing), outputNames),
                }).ToList(),
                DestinationFolderId = FolderId(Path.GetDirectoryName(designs[0])!),
            };
        }

        /// <summary>The design's dimensions with a plain, unique name, lengths in mm and angles in degrees.</summary>
        private static FusionCatalogResult Parameters(DocumentFile design)
        {
            var all = NativeDocument.Dimensions(design).ToList();
            var parameters = all.GroupBy(d => d.Name)
                .Where(named => named.Count() == 1 && named.Key.Length <= 100 && Regex.IsMatch(named.Key, "^[A-Za-z_][A-Za-z0-9_]*$"))
                .Take(500)
                .Select(named =>
                {
                    var (feature, name) = named.Single();
                    var angle = feature.Angular.Contains(name);
                    var unit = angle ? "deg" : "mm";
                    var value = Math.Round(feature.Dimensions[name] * (angle ? 180 / Math.PI : 1000), 9);
                    return new FusionCapturedParameter
                    {
                        Name = name, Unit = unit, Value = value, Expression = $"{value.ToString(CultureInfo.InvariantCulture)} {unit}",
                    };
                })
                .ToList();
            return new FusionCatalogResult { Parameters = parameters, SkippedParameterCount = all.Count - parameters.Count };
        }

        private (string Source, DocumentFile Document) Design(FusionDocumentReference? design, string? masterPath)
        {
            if (design is not null)
            {
                return Open(design.DataFileId, design.Version, ".f3d");
            }

            if (masterPath is null || !Path.IsPathRooted(masterPath) || !Path.GetExtension(masterPath).Equals(".f3d", StringComparison.OrdinalIgnoreCase)
                || !File.Exists(masterPath))
            {
                throw new InvalidOperationException($"No design to open: the request names no hub design and no .f3d file that exists ('{masterPath}').");
            }

            return (masterPath, DocumentFile.Load(masterPath));
        }

        private (string Path, DocumentFile Document) Open(string id, int version, string extension)
        {
            var path = Find(id, FileUrn, folder: false);
            if (!Path.GetExtension(path).Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"{id} is not a {(extension == ".f3d" ? "design" : "drawing")}.");
            }

            // Only version 1 is accepted in this stub, whereas Fusion keeps a version history for
            // each document; any other version throws, which the bridge answers with 400.
            if (version != 1)
            {
                throw new InvalidOperationException($"{Path.GetFileName(path)} has no version {version}; the hub keeps version 1.");
            }

            return (path, DocumentFile.Load(path));
        }

        /// <summary>The design a drawing shows: the first of its references, relative to the drawing's folder.</summary>
        private string DesignOf(string drawing)
        {
            var reference = DocumentFile.Load(drawing).References.FirstOrDefault()
                ?? throw new InvalidOperationException($"{Path.GetFileName(drawing)} shows no design.");
            var design = Path.GetFullPath(reference, Path.GetDirectoryName(drawing)!);
            return Inside(design) && File.Exists(design) && Path.GetExtension(design).Equals(".f3d", StringComparison.OrdinalIgnoreCase)
                ? design
                : throw new InvalidOperationException($"{Path.GetFileName(drawing)} shows {reference}, which is no design of the hub.");
        }

        private string Find(string? id, string prefix, bool folder)
        {
            string? path = null;
            if (id is not null && id.StartsWith(prefix, StringComparison.Ordinal))
            {
                try
                {
                    path = Path.GetFullPath(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(id.AsSpan(prefix.Length))), root);
                }
                catch (FormatException)
                {
                }
            }

            return path is not null && Inside(path) && (folder ? Directory.Exists(path) : File.Exists(path))
                ? path
                : throw new InvalidOperationException($"The hub holds no {(folder ? "folder" : "document")} '{id}'.");
        }

        private bool Inside(string path) => path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);

        private string FolderId(string folder) => FolderUrn + Token(Relative(folder));

        private string Relative(string path) => Path.GetRelativePath(root, path).Replace('\\', '/');

        private static string Token(string text) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(text));

        /// <summary>A file-name-safe output name for a drawing, unique within its set.</summary>
        private static string OutputName(string name, HashSet<string> taken)
        {
            var safe = Regex.Replace(name, "[^A-Za-z0-9_-]", "-").TrimStart('-', '_');
            safe = safe.Length == 0 ? "drawing" : safe[..Math.Min(safe.Length, 46)];
            var unique = safe;
            for (var n = 2; !taken.Add(unique); n++)
            {
                unique = $"{safe}-{n}";
            }

            return unique;
        }
    }
}
