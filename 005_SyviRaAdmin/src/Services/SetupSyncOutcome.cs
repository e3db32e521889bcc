namespace SyviRa.Admin.Services;

/// <summary>
/// Resultado de aplicar una acción.
/// </summary>
public enum SetupSyncOutcome
{
    /// <summary>
    /// Implicit values from zero; inserting a member shifts later ones.
    /// </summary>
    Created,
    Updated,
    UpToDate,
    Skipped,
    Failed
}
