/*
 * Describes a disposable SolidWorks service that is connected with StartAsync and released with
 * StopAsync, and that writes parts, assemblies and drawings from templates, variable values and
 * their units to output paths, then exports documents. The drawing step needs the part and
 * assembly to have been generated first.
 */
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

public interface ISolidWorksService : IDisposable
{
    /// <summary>
    /// Reports the start's outcome as a bool; IsConnected gives the connection state afterwards.
    /// </summary>
    Task<bool> StartAsync(CancellationToken cancellationToken = default);
    Task StopAsync();
    bool IsConnected { get; }

    Task<string> GeneratePartAsync(
        string templatePath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        ModelCustomizations? customizations = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// generatedPartPath can take the path returned by GeneratePartAsync; it, masterPartPath and
    /// customizations may all be left null.
    /// </summary>
    Task<string> GenerateAssemblyAsync(
        string templatePath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        string? generatedPartPath = null,
        string? masterPartPath = null,
        ModelCustomizations? customizations = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the drawing path and its PDF's path; the part and assembly must already exist.
    /// </summary>
    Task<(string DrawingPath, string PdfPath)> GenerateDrawingAsync(
        string templatePath,
        string generatedPartPath,
        string generatedAsmPath,
        Dictionary<string, object> variables,
        Dictionary<string, string> units,
        string outputPath,
        ModelCustomizations? partCustomizations = null,
        ModelCustomizations? drawingCustomizations = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves the document as PDF.
    /// </summary>
    Task<string> ExportToPdfAsync(string documentPath, string outputPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// optionsJson carries a format's export-options blob, such as ExportRequest.OptionsJson, and
    /// defaults to an empty JSON object.
    /// </summary>
    Task<string> ExportAsync(
        string documentPath,
        string outputPath,
        string optionsJson = "{}",
        CancellationToken cancellationToken = default);
}

internal enum RowFace
{
    Same,
    Opposite
}
