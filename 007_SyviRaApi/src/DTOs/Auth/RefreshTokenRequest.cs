/*
 * Request body carrying a refresh token; model validation rejects it when missing.
 */
using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Auth;

public class RefreshTokenRequest
{
    [Required(ErrorMessage = "Refresh token is required")]
    public string RefreshToken { get; set; } = string.Empty;
}
