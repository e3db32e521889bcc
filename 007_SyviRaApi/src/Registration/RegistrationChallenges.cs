using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace SyviRa.Api.Registration;

/// <summary>
/// The verification codes mailed during signup, held in memory for 10 minutes (one instance per
/// process). A challenge is bound to the tax ID and email it was sent for.
/// </summary>
public sealed class RegistrationChallenges
{
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(10);

    private sealed record Challenge(string Code, string TaxId, string Email, DateTime ExpiresAt);

    private readonly ConcurrentDictionary<string, Challenge> challenges = new();

    /// <summary>Creates a challenge with a six-digit code.</summary>
    public (string Id, string Code) Create(string taxId, string email)
    {
        foreach (var expired in challenges.Where(c => c.Value.ExpiresAt <= DateTime.UtcNow).ToArray())
            challenges.TryRemove(expired.Key, out _);
        var id = Guid.NewGuid().ToString("N");
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        challenges[id] = new Challenge(code, taxId, email, DateTime.UtcNow + Lifetime);
        return (id, code);
    }

    public void Remove(string id) => challenges.TryRemove(id, out _);

    /// <summary>Checks the code and spends the challenge when it matches.</summary>
    public bool Consume(string id, string code, string taxId, string email) => Verify(id, code, taxId, email, consume: true);

    public bool Verify(string id, string code, string taxId, string email, bool consume)
    {
        if (!challenges.TryGetValue(id, out var challenge)) return false;
        if (challenge.ExpiresAt <= DateTime.UtcNow)
        {
            challenges.TryRemove(id, out _);
            return false;
        }
        var matches = CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(challenge.Code), Encoding.UTF8.GetBytes(code.Trim()))
            && challenge.TaxId == taxId && string.Equals(challenge.Email, email, StringComparison.OrdinalIgnoreCase);
        // Only the caller that removes the challenge may use it, so a code is spent once.
        return matches && (!consume || challenges.TryRemove(id, out _));
    }
}
