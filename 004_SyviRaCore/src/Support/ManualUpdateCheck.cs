// Stand-in for the update service, which is not part of this project: every check and install reports that no update source is configured.
namespace SyviRa.Core.Support;

/// <summary>
/// An update found by a check.
/// </summary>
public sealed record AvailableUpdate(string Version);

/// <summary>
/// The Admin's "check for updates" command. This build has no update source configured, so the
/// check reports that instead of claiming the installation is up to date.
/// </summary>
public static class ManualUpdateCheck
{
    /// <summary>Null means up to date; throws when no update can be looked up.</summary>
    public static Task<AvailableUpdate?> CheckAsync() =>
        Task.FromException<AvailableUpdate?>(new InvalidOperationException(NoSource));

    public static string InstallationPrompt(AvailableUpdate update) => DesktopLanguage.Text(
        $"Hay disponible la versión {update.Version} de SyviRa. ¿Instalarla ahora?",
        $"SyviRa {update.Version} is available. Install it now?");

    public static void InstallNow() => throw new InvalidOperationException(NoSource);

    private static string NoSource => DesktopLanguage.Text(
        "No hay ninguna fuente de actualizaciones configurada.",
        "No update source is configured.");
}
