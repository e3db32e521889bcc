namespace SyviRa.Api.DTOs.Groups;

/// <summary>
/// Modelo de um membro do ProjectGroup.
/// </summary>
public class GroupMemberDto
{
    /// <summary>
    /// Identificador do usuario.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    /// Nome de usuario.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Email do usuario.
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// Data de associacao ao grupo.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}
