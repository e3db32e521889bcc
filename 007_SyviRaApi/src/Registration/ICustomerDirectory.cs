namespace SyviRa.Api.Registration;

/// <summary>
/// Lookup of customer records keyed by tax identity.
/// </summary>
public interface ICustomerDirectory
{
    /// <summary>
    /// Looks up a customer by tax identity.
    /// </summary>
    Task<CustomerRecord?> FindAsync(string? taxId, CancellationToken cancellationToken);
}
