namespace SyviRa.Core.Configuration;

/// <summary>
/// Where the server keeps its files (section "Storage"). The folders below RootPath are fixed;
/// a blank ModelsRootPath puts the project models under the projects folder.
/// </summary>
public class StorageOptions
{
    public const string SectionName = "Storage";

    public string RootPath { get; set; } = string.Empty;
    /// <summary>The web server's root; when set, configurator bundles are served from its "bundles" folder.</summary>
    public string? WebPath { get; set; }
    public string ModelsRootPath { get; set; } = string.Empty;
    /// <summary>Relative to a models root.</summary>
    public string DrawingsRootPath { get; set; } = "Drawings";
    public string ProjectFilesRootPath { get; set; } = string.Empty;

    public string GetProjectsPath() => Path.Combine(RootPath, "Projects");
    public string GetUploadsPath() => Path.Combine(RootPath, "Uploads");
    public string GetDocumentsPath() => Path.Combine(RootPath, "Documents");
    public string GetBundlesPath() =>
        string.IsNullOrWhiteSpace(WebPath) ? Path.Combine(RootPath, "Bundles") : Path.Combine(WebPath, "bundles");
    /// <summary>The project's "_Models" folder, which holds its masters.</summary>
    public string GetProjectModelsPath(string projectCode) =>
        Path.Combine(string.IsNullOrWhiteSpace(ModelsRootPath) ? GetProjectsPath() : ModelsRootPath, projectCode, "_Models");
    public string GetJobOutputPath(Guid jobId) => Path.Combine(RootPath, "Jobs", jobId.ToString());
}
