using Microsoft.AspNetCore.Identity;

namespace SyviRa.Infrastructure.Identity;

/// <summary>
/// Identity user of the API. MetadataJson holds customer data as JSON (TaxId, customerNumber,
/// CustomerName) for users who signed up themselves.
/// </summary>
public class ApplicationUser : IdentityUser
{
    public string? FullName { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? MetadataJson { get; set; }
}
