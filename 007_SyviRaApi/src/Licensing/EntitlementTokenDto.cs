namespace SyviRa.Api.Licensing;

/// <summary>
/// A signed snapshot of the licence's entitlement, as returned by the control plane at activation.
/// </summary>
/// <param name="Status">The licence status (e.g. "Active").</param>
/// <param name="ServerTimeUtc">UTC time the control plane signed the token.</param>
/// <param name="GraceUntilUtc">UTC time until which the grace window is signed.</param>
/// <param name="Signature">Base64 Ed25519 signature over the canonical payload.</param>
public sealed record EntitlementTokenDto(
    string Status,
    string ServerTimeUtc,
    string GraceUntilUtc,
    string Signature);
