/*
 * Holds a secret key, issuer, audience and access- and refresh-token lifetimes, each with a
 * default value.
 */
namespace SyviRa.Api.Configuration;

public class JwtSettings
{
    public string SecretKey { get; set; } = string.Empty;
    public string Issuer { get; set; } = "SyviRa.Api";
    public string Audience { get; set; } = "SyviRa.Clients";
    public int AccessTokenExpirationMinutes { get; set; } = 60;
    public int RefreshTokenExpirationDays { get; set; } = 7;
}
