using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Groups;

/// <summary>
/// Request para adicionar usuario a um ProjectGroup.
/// </summary>
public class AddMemberRequest
{
    /// <summary>
    /// Identificador do usuario a ser adicionado.
    /// </summary>
    [Required]
    public string UserId { get; set; } = string.Empty;
}
