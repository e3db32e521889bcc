using SyviRa.Core.Configuration;

namespace SyviRa.Api.Services;

/// <summary>
/// Joins a new project to a configurator bundle already deployed under its code
/// (/bundles/{code}/index.html, the URL an upload gives it).
/// </summary>
public static class ProjectBundleAssociationService
{
    public static string? FindBundleUrl(StorageOptions storage, string code) =>
        File.Exists(Path.Combine(storage.GetBundlesPath(), code, "index.html"))
            ? "/bundles/" + code + "/index.html"
            : null;
}
