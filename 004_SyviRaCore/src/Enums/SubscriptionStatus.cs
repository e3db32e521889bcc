/*
 * Names five subscription states with fixed values from zero to four.
 */
namespace SyviRa.Core.Enums;

public enum SubscriptionStatus
{
    Trialing = 0,
    Active = 1,
    PastDue = 2,
    Suspended = 3,
    Cancelled = 4
}
