namespace SyviRa.Admin.Models;

/// <summary>
/// The SQL Server connection of the customer registration.
/// </summary>
public sealed class RegistrationConnection
{
    public string Server { get; set; } = "";
    public string Database { get; set; } = "";
    public string User { get; set; } = "";
    public string Password { get; set; } = "";
    public bool IntegratedSecurity { get; set; }
    public bool TrustServerCertificate { get; set; }
}
