namespace SyviRa.Core.Constants;

/// <summary>
/// Customer-visible branding and native forge/schema stamps.
/// </summary>
public static class Branding
{
    /// <summary>
    /// Stamped into native output; changing it alters every newly written model and manifest.
    /// </summary>
    public const string InternalFormatVersion = "NXC_2026_A";

    /// <summary>
    /// Fingerprint stamped on native models and package manifest.
    /// </summary>
    public const string ForgeFingerprint = "NXC-FORGE-7B3F2A1E-9C4D-4862-B051-4F1D8E0AC73C";

    /// <summary>
    /// Native schema namespace.
    /// </summary>
    public const string SchemaNamespace = "nexuscad/nxc-genesis-2026";

    /// <summary>
    /// Stable marker for the native bootstrap (logs and diagnostics only).
    /// </summary>
    public const string StartupMarker = "[nxc-forge] NexusCad genesis 2026 — " + ForgeFingerprint;
}
