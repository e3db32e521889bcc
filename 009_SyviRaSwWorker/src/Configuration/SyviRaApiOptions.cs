/*
 * Binds the SyviRaApi section: the API base address, defaulting to a local port, and login
 * credentials.
 */
namespace SyviRa.SwWorker.Configuration;

public sealed class SyviRaApiOptions
{
    public const string SectionName = "SyviRaApi";

    public string BaseUrl { get; set; } = "http://localhost:5140";
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
