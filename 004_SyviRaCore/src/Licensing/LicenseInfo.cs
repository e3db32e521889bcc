namespace SyviRa.Core.Licensing;

/// <summary>
/// The signed content of a licence, serialised camelCase by LicenseService. A licence whose
/// ValidUntil lies in the past validates as Expired.
/// </summary>
public class LicenseInfo
{
    public DateTime ValidUntil { get; set; }
}
