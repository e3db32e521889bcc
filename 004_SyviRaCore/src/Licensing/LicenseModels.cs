namespace SyviRa.Core.Licensing;

public static class EntitlementTokenPayload
{
    /// <summary>
    /// Fields are joined with '|', so no field may contain '|' without making the payload
    /// ambiguous. Signer and verifier must build it in the same field order.
    /// </summary>
    public static string Build(string status, string serverTimeUtcIso, string graceUntilUtcIso, string fingerprint)
        => $"{status}|{serverTimeUtcIso}|{graceUntilUtcIso}|{fingerprint}";
}

public static class ConfiguratorGrantPayload
{
    /// <summary>
    /// The payload a configurator grant signature covers, joined with '|' like
    /// EntitlementTokenPayload. ValidUntil is written in UTC to the second, so a value read back
    /// from storage with a different kind or sub-second precision builds the same text.
    /// </summary>
    public static string Build(Guid accountId, Guid installationId, string fingerprint, Guid projectId,
        Guid reservationId, DateTime validUntil)
        => $"{accountId}|{installationId}|{fingerprint}|{projectId}|{reservationId}|" +
           validUntil.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
}
/// <summary>
/// Reason is set for every state except Valid. Info is present only for Valid and Expired.
/// </summary>
public class LicenseValidationResult
{
    public LicenseState State { get; init; }
    public string? Reason { get; init; }
    public LicenseInfo? Info { get; init; }
    public bool IsValid => State == LicenseState.Valid;

    public static LicenseValidationResult Absent() => new()
        { State = LicenseState.Absent, Reason = "no_license" };
    public static LicenseValidationResult Invalid(string reason) => new()
        { State = LicenseState.Invalid, Reason = reason };
    public static LicenseValidationResult Expired(LicenseInfo info) => new()
        { State = LicenseState.Expired, Reason = "expired", Info = info };
    public static LicenseValidationResult Ok(LicenseInfo info) => new()
        { State = LicenseState.Valid, Info = info };
}
