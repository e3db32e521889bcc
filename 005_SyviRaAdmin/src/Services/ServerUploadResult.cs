namespace SyviRa.Admin.Services;

/// <summary>
/// What became of one project (or of the server connection) in an upload or web synchronization.
/// </summary>
public sealed record ServerUploadResult(string Code, ServerUploadOutcome Outcome, string? Detail = null);
