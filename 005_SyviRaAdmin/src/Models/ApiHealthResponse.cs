/*
 * Immutable record carrying a health reply's status, timestamp, version and service name.
 */
namespace SyviRa.Admin.Models;

public sealed record ApiHealthResponse(string Status, DateTime Timestamp, string Version, string Service);
