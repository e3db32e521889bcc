/*
 * Holds an account's name, slug, status, creation time and optional JSON metadata, plus its
 * subscriptions, which start as an empty list.
 */
using SyviRa.Core.Enums;

namespace SyviRa.Core.Entities;

public class Account
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public AccountStatus Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? MetadataJson { get; set; }

    public ICollection<Subscription> Subscriptions { get; set; } = new List<Subscription>();
}
