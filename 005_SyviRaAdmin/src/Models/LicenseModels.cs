namespace SyviRa.Admin.Models;

/// <summary>
/// The API's licence verdict: whether the installation may run, why, in which mode and until when.
/// </summary>
public sealed class LicenseStatus
{
    public bool Allowed { get; set; }
    public string? Reason { get; set; }
    public string Mode { get; set; } = "unknown";
    public DateTime? UntilUtc { get; set; }
}

public sealed record ActivateLicenseRequest(string LicenseKey);

public sealed class LicenseActivationResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public LicenseStatus? Verdict { get; set; }
}
