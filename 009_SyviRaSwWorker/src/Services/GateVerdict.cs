/*
 * Pairs an Allowed flag with a Reason string; as a record, it compares by value.
 */
namespace SyviRa.SwWorker.Services;

public sealed record GateVerdict(bool Allowed, string Reason);
