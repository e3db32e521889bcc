namespace SyviRa.SwWorker.Services;

/// <summary>
/// A CAD engine other than SolidWorks that generates a job's native files. Engine is the name from
/// CadEngines; a busy engine keeps its jobs pending.
/// </summary>
public interface ICadEngineAdapter
{
    string Engine { get; }

    Task<bool> IsBusyAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Writes the generation's files into its OutputDirectory and names them, each with its type.
    /// </summary>
    Task<IReadOnlyList<CadOutputFile>> GenerateAsync(NativeCadGeneration generation, CancellationToken cancellationToken);
}

/// <summary>A file an engine wrote, by name within the generation's output folder.</summary>
public sealed record CadOutputFile(string FileName, string FileType);
