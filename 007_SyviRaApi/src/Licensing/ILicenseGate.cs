using SyviRa.Core.Entitlement;

namespace SyviRa.Api.Licensing;

/// <summary>
/// Entitlement gate that caches the last known /v1/license-status response and
/// exposes whether the licensee is allowed to operate. Honors the signed JWT's
/// jwt-enforcement gracePeriodEndsAtUnix as a hard deadline, so clients cannot
/// bypass rate-limit honoring simply because the server's per-response grace has
/// elapsed.
/// </summary>
public interface ILicenseGate
{
    /// <summary>
    /// Replace the cached verdict with the given entitlement token. The token is
    /// expected to have been signature-validated by SyviRaBackendClient (L.2)
    /// before reaching here — this gate trusts the validated claims.
    /// Pass null to clear the cached token (falls back to open-source verdict).
    /// </summary>
    void ApplyToken(EntitlementTokenDto token);

    /// <summary>
    /// True when work-gating middleware should allow paid-feature requests.
    /// In open-source/evaluation mode (no token), always returns true.
    /// </summary>
    bool IsWorkAllowed(out string reason);

    /// <summary>
    /// Reflects the token last passed to ApplyToken, whose signed grace deadline is treated as hard
    /// rather than the per-response grace.
    /// </summary>
    GateVerdict GetVerdict();
}
