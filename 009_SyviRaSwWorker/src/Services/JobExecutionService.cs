/*
 * Completion carries optional generated files and variables, both possibly null; failure carries
 * an error message and stack trace.
 */
using SyviRa.SwWorker.Models;

namespace SyviRa.SwWorker.Services;

public sealed record JobCompletionRequest(
    List<GeneratedFile>? GeneratedFiles,
    Dictionary<string, object>? CalculatedVariables);

public sealed record JobFailureRequest(
    string ErrorMessage,
    string StackTrace);
