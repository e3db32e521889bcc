/*
 * Immutable result records for license activation, heartbeat, and configurator reservation,
 * release and status calls; each carries an outcome flag or status string, an optional reason, and
 * a token or grants where relevant.
 */
namespace SyviRa.Api.Licensing;

public sealed record ActivateResult(
    bool Success,
    string? Reason,
    EntitlementTokenDto? Token);

public sealed record HeartbeatResult(
    string Status,
    string? Reason,
    EntitlementTokenDto? Token);

public sealed record ConfiguratorReservationResult(
    bool Success,
    int StatusCode,
    string? Reason,
    ConfiguratorGrantDto? Grant);

public sealed record ConfiguratorReleaseResult(
    bool Success,
    int StatusCode,
    string? Reason);

public sealed record ConfiguratorStatusResult(
    bool Success,
    int StatusCode,
    string? Reason,
    IReadOnlyCollection<ConfiguratorGrantDto>? Grants)
{
    /// <summary>
    /// These quota figures sit outside the positional constructor, so they stay null unless set
    /// with an initializer.
    /// </summary>
    public int? Limit { get; init; }
    public int? Used { get; init; }
    public int? Remaining { get; init; }
}

public sealed record ConfiguratorGrantDto(
    Guid ReservationId,
    Guid AccountId,
    Guid InstallationId,
    Guid ProjectId,
    DateTime ValidUntilUtc,
    string Signature);
