using System.ComponentModel.DataAnnotations;

namespace SyviRa.Api.DTOs.Groups;

/// <summary>
/// Request para atualizar um ProjectGroup.
/// </summary>
public class UpdateGroupRequest
{
    /// <summary>
    /// Nome amigavel do grupo.
    /// </summary>
    [Required]
    [StringLength(200)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Descricao do grupo.
    /// </summary>
    [StringLength(1000)]
    public string? Description { get; set; }

    /// <summary>
    /// Diretorio base do workspace para grupos em modo Code.
    /// </summary>
    [StringLength(500)]
    public string? WorkspacePath { get; set; }

    /// <summary>
    /// URL do icone customizado.
    /// </summary>
    [StringLength(500)]
    public string? IconUrl { get; set; }

    /// <summary>
    /// Configuracoes de seguranca em JSON.
    /// </summary>
    public string? SecuritySettingsJson { get; set; }

    /// <summary>
    /// Configuracoes de autopilot em JSON.
    /// </summary>
    public string? AutopilotSettingsJson { get; set; }
}
