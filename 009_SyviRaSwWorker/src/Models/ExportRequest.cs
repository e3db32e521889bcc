namespace SyviRa.SwWorker.Models;

/// <summary>
/// One generation export format, resolved from a project's output
/// settings. <paramref name="OptionsJson"/> is the format's
/// export-options blob.
/// </summary>
public sealed record ExportRequest(
    string Format,
    string Extension,
    string DocumentType,
    string OptionsJson = "{}");
