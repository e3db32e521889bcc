namespace SyviRa.Api.Registration;

/// <summary>
/// Customer self-signup (section "CustomerRegistration"): the customer's SQL Server directory (a
/// schema.view and its columns), the access group new customers join, and the SMTP server that mails
/// the verification code. The Admin's saved copy is kept encrypted by RegistrationSettingsStore.
/// </summary>
public sealed class CustomerRegistrationOptions
{
    public const string SectionName = "CustomerRegistration";

    public bool Enabled { get; set; }
    public string ConnectionString { get; set; } = "";
    public string View { get; set; } = "";
    public string TaxIdColumn { get; set; } = "";
    public string NameColumn { get; set; } = "";
    public string NumberColumn { get; set; } = "";
    public string EmailColumn { get; set; } = "";
    public Guid CustomerGroupId { get; set; }
    public string SmtpHost { get; set; } = "";
    public int SmtpPort { get; set; } = 587;
    public string SmtpUser { get; set; } = "";
    public string SmtpPassword { get; set; } = "";
    public string SenderEmail { get; set; } = "";
}
