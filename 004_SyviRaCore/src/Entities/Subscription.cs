namespace SyviRa.Core.Entities;

/// <summary>
/// A subscription owned by an account (Account.Subscriptions).
/// </summary>
public class Subscription
{
    public Guid Id { get; set; }
    public Guid AccountId { get; set; }
}
