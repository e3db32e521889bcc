namespace SyviRa.Api.Configuration;

/// <summary>
/// Activation settings of the installation. Activation is enforced unless it is
/// explicitly turned off.
/// </summary>
public sealed class ActivationOptions
{
    public const string SectionName = "Activation";

    /// <summary>
    /// Defaults to an empty array, never null, so callers can enumerate it without a check.
    /// </summary>
    public Guid[] LocalTestProjectIds { get; set; } = Array.Empty<Guid>();

    public string ControlPlaneUrl { get; set; } = string.Empty;

    public string LicenseKey { get; set; } = string.Empty;

    public string PublicKeyBase64 { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true, so leaving the key out of the Activation section keeps enforcement on.
    /// </summary>
    public bool EnforceActivation { get; set; } = true;

    public int TrialDays { get; set; } = 30;

    /// <summary>
    /// Given in minutes, so the default of 5 means one heartbeat every 300 seconds.
    /// </summary>
    public int HeartbeatIntervalMinutes { get; set; } = 5;
}
