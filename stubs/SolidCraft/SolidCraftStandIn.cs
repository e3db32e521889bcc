// Stand-in for the SolidCraft command line ("sc"), which is not available here. It does the one command the worker's
// SolidCraftCadEngine runs, "sc generate --request <file>": it reads the request (target, master, outputDirectory,
// baseName, parameters {name, value, unit}, formats, native), applies the values to the master and writes the native
// file (the master's extension) and each asked format (STEP, STL) as <baseName>.<ext> into outputDirectory. A master
// is a document in the SolidWorks stand-in's plain JSON form (NativeDocument). A request it cannot do leaves nothing
// written, puts its reason on standard error and exits 1 (2 for a command line it does not know).
using System.Text.Json;
using SolidWorks.Interop.StandIn;
using SyviRa.Stubs.NativeCad;

namespace SyviRa.Stubs.SolidCraft;

public static class SolidCraftStandIn
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly Dictionary<string, string> Exports = new() { ["STEP"] = ".step", ["STL"] = ".stl" };

    public static int Main(string[] args)
    {
        if (args is not ["generate", "--request", var requestPath])
        {
            Console.Error.WriteLine("usage: sc generate --request <file>");
            return 2;
        }

        try
        {
            foreach (var file in Generate(requestPath))
            {
                Console.WriteLine(file);
            }

            return 0;
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or JsonException or UnauthorizedAccessException or InvalidDataException)
        {
            Console.Error.WriteLine("sc: " + ex.Message);
            return 1;
        }
    }

    private static List<string> Generate(string requestPath)
    {
        var request = JsonSerializer.Deserialize<GenerateRequest>(File.ReadAllText(requestPath), Json)
            ?? throw new InvalidOperationException("the request is empty");
        if (string.IsNullOrWhiteSpace(request.BaseName) || request.BaseName != Path.GetFileName(request.BaseName)
            || string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new InvalidOperationException("the request names no output folder or no plain base name");
        }

        var unknown = request.Formats.FirstOrDefault(format => !Exports.ContainsKey(format));
        if (unknown is not null)
        {
            throw new InvalidOperationException($"cannot export {unknown}; formats are STEP and STL");
        }

        if (!File.Exists(request.Master))
        {
            throw new InvalidOperationException($"the master does not exist: {request.Master}");
        }

        var model = DocumentFile.Load(request.Master);
        foreach (var parameter in request.Parameters)
        {
            NativeDocument.Apply(model, parameter.Name, parameter.Value, parameter.Unit);
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var written = new List<string>();
        if (request.Native)
        {
            written.Add(Path.Combine(request.OutputDirectory, request.BaseName + Path.GetExtension(request.Master)));
            model.Save(written[^1]);
        }

        foreach (var format in request.Formats)
        {
            written.Add(Path.Combine(request.OutputDirectory, request.BaseName + Exports[format]));
            NativeDocument.Export("SolidCraft stand-in", written[^1], request.Master, model);
        }

        return written;
    }

    private sealed record GenerateRequest(
        string Target,
        string Master,
        string OutputDirectory,
        string BaseName,
        List<Parameter> Parameters,
        List<string> Formats,
        bool Native);

    private sealed record Parameter(string Name, double Value, string Unit);
}
