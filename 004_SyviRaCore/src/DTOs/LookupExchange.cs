namespace SyviRa.Core.DTOs;

/// <summary>A workspace lookup table as a workspace package carries it.</summary>
public sealed record LookupExchange(string Name, string? Description, string DataJson);
