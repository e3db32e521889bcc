namespace SyviRa.Core.Entitlement;

/// <summary>The output of one gate check: whether actions are allowed now, why, in which mode,
/// and until when.</summary>
public sealed record GateVerdict(bool Allowed, string? Reason, string Mode = "unknown", DateTime? UntilUtc = null);
