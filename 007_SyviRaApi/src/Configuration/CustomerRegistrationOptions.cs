namespace SyviRa.Api.Registration;

/// <summary>
/// The customer self-signup settings, saved encrypted in Storage:RootPath/Data/customer-registration.protected.
/// Only the member the lookup-table SQL link reads is here (its SQL Server connection); the signup
/// code of the Registration folder (issue 9) holds the full set.
/// </summary>
public sealed class CustomerRegistrationOptions
{
    public string? ConnectionString { get; set; }
}
