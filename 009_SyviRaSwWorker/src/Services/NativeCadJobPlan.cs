using System.Globalization;
using System.Text.RegularExpressions;
using SyviRa.Core.Cad;
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// One run of a non-SolidWorks engine: a master (or, for Fusion, a document set) with the values of
/// its bound parameters, written under BaseName into OutputDirectory.
/// </summary>
public sealed record NativeCadGeneration(
    string Engine,
    string Target,
    string MasterPath,
    string OutputDirectory,
    string BaseName,
    IReadOnlyList<NativeCadParameter> Parameters,
    IReadOnlyList<string> OutputFormats,
    bool GenerateNative,
    FusionDocumentSet? DocumentSet,
    Guid ExecutionId);

/// <summary>A model parameter and the value a variable gives it, in the binding's unit.</summary>
public sealed record NativeCadParameter(string Name, double Value, string Unit);

/// <summary>
/// Plans the generations of a job for a native engine, checks the files an engine reports and moves
/// them into the job folder.
/// </summary>
public static class NativeCadJobPlan
{
    private const int MaxBaseNameLength = 100;

    /// <summary>
    /// A name fit for a file or folder on Windows: characters a path cannot hold become '_', and a
    /// blank or reserved name falls back to the job id.
    /// </summary>
    public static string SafeBaseName(string name, Guid jobId)
    {
        const string windowsInvalid = "<>:\"/\\|?*";
        var safe = new string((name ?? string.Empty).Trim()
                .Select(c => char.IsControl(c) || windowsInvalid.Contains(c) || Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)
                .ToArray())
            .Trim(' ', '.');
        if (safe.Length > MaxBaseNameLength)
        {
            safe = safe[..MaxBaseNameLength].TrimEnd(' ', '.');
        }

        return safe.Length == 0 || safe.All(c => c == '_')
               || Regex.IsMatch(safe, @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])(\..*)?$", RegexOptions.IgnoreCase)
            ? jobId.ToString("N")
            : safe;
    }

    /// <summary>
    /// Fusion makes one generation per document set; other engines one for the part master and, when
    /// the job asks for it, one for the assembly master. Each gets its own folder under the attempt
    /// directory, and the assembly's files the suffix "_Assembly".
    /// </summary>
    public static IReadOnlyList<NativeCadGeneration> BuildAll(
        GenerationJob job,
        IReadOnlyDictionary<string, object?> values,
        string projectModelsPath,
        string attemptDirectory,
        string baseName,
        Guid executionId)
    {
        var configuration = job.CadConfiguration;
        var modelsPath = string.IsNullOrWhiteSpace(configuration.ModelsPath) ? projectModelsPath : configuration.ModelsPath;
        var parameters = configuration.ParameterBindings
            .Select(binding => new NativeCadParameter(binding.Parameter, Number(values, binding), binding.Unit))
            .ToList();
        var formats = (configuration.OutputFormats ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(f => f.ToUpperInvariant())
            .Distinct()
            .ToList();

        NativeCadGeneration Generation(string target, string master, FusionDocumentSet? set) => new(
            job.CadEngine,
            target,
            master,
            Path.Combine(attemptDirectory, target),
            target == "Assembly" ? baseName + "_Assembly" : baseName,
            parameters,
            formats,
            configuration.GenerateNative,
            set,
            executionId);

        if (job.CadEngine == CadEngines.Fusion)
        {
            if (configuration.FusionDocumentSets.Count == 0)
            {
                throw new InvalidOperationException("The Fusion job has no document set to generate.");
            }

            return configuration.FusionDocumentSets
                .Select(set => Generation(set.Target, configuration.MasterPath, set))
                .ToList();
        }

        if (string.IsNullOrWhiteSpace(configuration.MasterPath))
        {
            throw new InvalidOperationException($"The {job.CadEngine} job names no master.");
        }

        var generations = new List<NativeCadGeneration> { Generation("Part", Path.Combine(modelsPath, configuration.MasterPath), null) };
        if (configuration.GenerateAssembly && !string.IsNullOrWhiteSpace(configuration.AssemblyMasterPath))
        {
            generations.Add(Generation("Assembly", Path.Combine(modelsPath, configuration.AssemblyMasterPath), null));
        }

        return generations;
    }

    /// <summary>
    /// The files an engine reported, as job outputs. Each must be a bare name of a non-empty file in the
    /// generation's folder, named once, and every requested format must be among them.
    /// </summary>
    public static IReadOnlyList<GeneratedFile> ValidateFiles(
        string engine,
        NativeCadGeneration generation,
        IEnumerable<(string FileName, string FileType)> files)
    {
        var result = new List<GeneratedFile>();
        foreach (var (fileName, fileType) in files)
        {
            var path = Path.Combine(generation.OutputDirectory, fileName ?? string.Empty);
            if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) || fileName is "." or ".."
                || string.IsNullOrWhiteSpace(fileType) || !File.Exists(path) || new FileInfo(path).Length == 0)
            {
                throw new InvalidOperationException($"{engine} reported an output that is not a file it wrote: '{fileName}'.");
            }

            if (result.Any(f => string.Equals(f.FileName, fileName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException($"{engine} reported '{fileName}' twice.");
            }

            result.Add(new GeneratedFile
            {
                FileName = fileName,
                FilePath = path,
                FileType = fileType.ToUpperInvariant(),
                FileSizeBytes = new FileInfo(path).Length
            });
        }

        if (result.Count == 0)
        {
            throw new InvalidOperationException($"{engine} produced no files for the {generation.Target}.");
        }

        foreach (var format in generation.OutputFormats.Where(f => !result.Any(r => r.FileType == f)))
        {
            throw new InvalidOperationException($"{engine} did not produce the requested {format} for the {generation.Target}.");
        }

        return result;
    }

    /// <summary>Moves each file into the job folder, replacing a file of the same name.</summary>
    public static IReadOnlyList<GeneratedFile> Promote(IEnumerable<GeneratedFile> files, string jobDirectory)
    {
        Directory.CreateDirectory(jobDirectory);
        var promoted = new List<GeneratedFile>();
        foreach (var file in files)
        {
            var target = Path.Combine(jobDirectory, file.FileName);
            File.Move(file.FilePath, target, overwrite: true);
            promoted.Add(file with { FilePath = target });
        }

        return promoted;
    }

    private static double Number(IReadOnlyDictionary<string, object?> values, CadParameterBinding binding)
    {
        values.TryGetValue(binding.Variable, out var value);
        return Number(value)
            ?? throw new InvalidOperationException(
                $"Variable '{binding.Variable}', bound to parameter '{binding.Parameter}', has no numeric value.");
    }

    /// <summary>A job value, as JobProcessor.MergeJobValues unwraps it, as a finite number (a .NET number, or text holding one); null otherwise.</summary>
    internal static double? Number(object? value)
    {
        double? number = value switch
        {
            string text => Parse(text),
            bool => null,
            IConvertible convertible => convertible.ToDouble(CultureInfo.InvariantCulture),
            _ => null,
        };
        return number is { } n && double.IsFinite(n) ? n : null;
    }

    private static double? Parse(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;
}
