using SyviRa.Core.Cad;

namespace SyviRa.SwWorker.Models;

/// <summary>
/// The envelope every API reply comes in: Success, Data and Message.
/// </summary>
public sealed record ApiResponse<T>
{
    public bool Success { get; init; }
    public T? Data { get; init; }
    public string? Message { get; init; }
}

public sealed record LoginRequest(string Email, string Password);

/// <summary>
/// Reply to a sign-in; ExpiresAt is when the access token stops being accepted.
/// </summary>
public sealed record LoginResponse
{
    public string AccessToken { get; init; } = string.Empty;
    public DateTime ExpiresAt { get; init; }
}

/// <summary>
/// A generation job as the API hands it to the worker. Variable values are untyped and arrive as
/// JSON elements.
/// </summary>
public sealed record GenerationJob
{
    public Guid Id { get; init; }
    public Guid ModelInstanceId { get; init; }
    public Guid ProjectId { get; init; }
    public string ProjectCode { get; init; } = string.Empty;
    public string CadEngine { get; init; } = CadEngines.SolidWorks;
    public CadJobConfiguration CadConfiguration { get; init; } = new();
    public Dictionary<string, object?> InputVariables { get; init; } = new();
    public Dictionary<string, object?> CalculatedVariables { get; init; } = new();
}

/// <summary>
/// A file a job produced, reported to the API on completion.
/// </summary>
public sealed record GeneratedFile
{
    public string FileName { get; init; } = string.Empty;
    public string FilePath { get; init; } = string.Empty;
    public string FileType { get; init; } = string.Empty;
    public long FileSizeBytes { get; init; }
}
