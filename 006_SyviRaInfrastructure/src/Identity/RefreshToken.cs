namespace SyviRa.Infrastructure.Identity;

/// <summary>
/// A refresh token issued to a user at sign-in (table RefreshTokens). A token is usable until
/// ExpiresAt unless RevokedAt is set.
/// </summary>
public class RefreshToken
{
    public Guid Id { get; set; }
    public string UserId { get; set; } = string.Empty;
    public ApplicationUser User { get; set; } = null!;
    public string Token { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? RevokedAt { get; set; }
}
