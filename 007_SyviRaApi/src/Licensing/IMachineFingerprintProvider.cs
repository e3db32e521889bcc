namespace SyviRa.Api.Licensing;

/// <summary>
/// Produces a stable, opaque fingerprint for the current host so the license
/// backend can track per-license activation counts without sending machine
/// details. Contract: same input MUST produce the same fingerprint across
/// restarts; only CPU/disk/NIC changes (true hardware replacement) should
/// invalidate it. The derivation is intentionally private to callers.
/// </summary>
public interface IMachineFingerprintProvider
{
    /// <summary>
    /// A stable hardware-derived fingerprint for the current host. SHA-256 of a
    /// fixed identifier, full lowercase hex (64 chars) — matching the
    /// control-plane <c>^[a-f0-9]{64}$</c> contract. Echoed by both the
    /// <c>get-public-key</c> challenge and every license response; a truncated
    /// 32-char form would fail the JWT <c>fingerprint</c> binding with
    /// <c>fingerprint_mismatch</c>.
    /// </summary>
    string GetFingerprint();
}
