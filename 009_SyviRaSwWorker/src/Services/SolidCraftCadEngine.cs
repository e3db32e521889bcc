using System.Diagnostics;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.Core.Cad;
using SyviRa.SwWorker.Configuration;

namespace SyviRa.SwWorker.Services;

/// <summary>
/// Generates through the SolidCraft command line (CliPath, else "sc" on PATH). The CLI's contract is
/// not part of this project; the call below is assumed, the least the callers need: each generation
/// is written as a JSON request file and run as "sc generate --request &lt;file&gt;", a non-zero exit
/// code is a failure, and the files the run leaves in the generation's own folder are its outputs.
/// </summary>
public sealed class SolidCraftCadEngine : ICadEngineAdapter
{
    private const string RequestFileName = ".solidcraft-request.json";
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly SolidCraftOptions _options;
    private readonly ICadProcessRunner _runner;
    private readonly ILogger<SolidCraftCadEngine> _logger;

    public SolidCraftCadEngine(IOptions<SolidCraftOptions> options, ICadProcessRunner runner, ILogger<SolidCraftCadEngine> logger)
    {
        _options = options.Value;
        _runner = runner;
        _logger = logger;
    }

    public string Engine => CadEngines.SolidCraft;

    // Every generation runs its own process, so no run waits for another.
    public Task<bool> IsBusyAsync(CancellationToken cancellationToken) => Task.FromResult(false);

    public async Task<IReadOnlyList<CadOutputFile>> GenerateAsync(NativeCadGeneration generation, CancellationToken cancellationToken)
    {
        if (!File.Exists(generation.MasterPath))
        {
            throw new FileNotFoundException($"The SolidCraft master does not exist: {generation.MasterPath}", generation.MasterPath);
        }

        Directory.CreateDirectory(generation.OutputDirectory);
        var request = Path.Combine(generation.OutputDirectory, RequestFileName);
        await File.WriteAllTextAsync(request, JsonSerializer.Serialize(new
        {
            generation.Target,
            Master = generation.MasterPath,
            generation.OutputDirectory,
            generation.BaseName,
            generation.Parameters,
            Formats = generation.OutputFormats,
            Native = generation.GenerateNative,
        }, Json), cancellationToken);

        var startInfo = new ProcessStartInfo(string.IsNullOrWhiteSpace(_options.CliPath) ? "sc" : _options.CliPath)
        {
            WorkingDirectory = generation.OutputDirectory,
        };
        startInfo.ArgumentList.Add("generate");
        startInfo.ArgumentList.Add("--request");
        startInfo.ArgumentList.Add(request);

        _logger.LogInformation("SolidCraft: generating the {Target} of {Master}", generation.Target, generation.MasterPath);
        var result = await _runner.RunAsync(startInfo, TimeSpan.FromSeconds(_options.TimeoutSeconds), cancellationToken);
        File.Delete(request);
        if (result.TimedOut)
        {
            throw new TimeoutException($"SolidCraft did not finish the {generation.Target} within {_options.TimeoutSeconds} s.");
        }

        if (result.ExitCode != 0)
        {
            throw new InvalidOperationException(
                $"SolidCraft failed on the {generation.Target} (exit code {result.ExitCode}): {result.StandardError.Trim()}");
        }

        return Directory.EnumerateFiles(generation.OutputDirectory)
            .Select(path => new CadOutputFile(Path.GetFileName(path), Path.GetExtension(path).TrimStart('.').ToUpperInvariant()))
            .ToList();
    }
}
