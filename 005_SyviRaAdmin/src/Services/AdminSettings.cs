/*
 * Holds settings as mutable properties with defaults: a local portal address, a service name and a
 * publish folder, while every other value starts as an empty string.
 */
namespace SyviRa.Admin.Services;

public sealed class AdminSettings
{
    public string PortalDeploymentUrl { get; set; } = "http://localhost:5140";

    public string PortalDeploymentPasswordProtected { get; set; } = string.Empty;

    public string PortalDeploymentEmail { get; set; } = string.Empty;

    public string WebServiceName { get; set; } = "SyviRaApi";

    public string EditorPath { get; set; } = string.Empty;

    public string WebSourcePath { get; set; } = string.Empty;

    public string ApiSourcePath { get; set; } = string.Empty;

    public string ApiPublishPath { get; set; } = "C:\\SyviRa\\Api";
}
