namespace SyviRa.Api.DTOs.Documents;

/// <summary>
/// Requisição para atualizar um template existente
/// </summary>
public class UpdateDocumentTemplateRequest
{
    /// <summary>
    /// Nome de exibição
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Descrição do template
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Conteúdo do template (HTML/Razor)
    /// </summary>
    public string? TemplateContent { get; set; }

    /// <summary>
    /// Categoria do documento
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// JSON com lista de variáveis esperadas
    /// </summary>
    public string? ExpectedVariablesJson { get; set; }

    /// <summary>
    /// Indica se está ativo
    /// </summary>
    public bool? IsActive { get; set; }

    /// <summary>
    /// Ordem de exibição
    /// </summary>
    public int? DisplayOrder { get; set; }
}
