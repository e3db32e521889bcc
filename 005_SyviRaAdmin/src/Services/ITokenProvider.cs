namespace SyviRa.Admin.Services;

/// <summary>
/// Proveedor de tokens de autenticación
/// </summary>
public interface ITokenProvider
{
    /// <summary>
    /// Token de acceso actual
    /// </summary>
    string? Token { get; set; }

    /// <summary>
    /// Token de refresco actual
    /// </summary>
    string? RefreshToken { get; set; }

    /// <summary>
    /// Intenta renovar el token de acceso
    /// </summary>
    Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default);
}
