using SyviRa.Documents.Models;

namespace SyviRa.Documents.Interfaces;

/// <summary>
/// Produces Word documents, from a template file path or from template bytes.
/// </summary>
public interface IDocxDocumentService
{
    /// <summary>
    /// Generates a DOCX document from a Word template file.
    /// </summary>
    Task<DocumentResult> GenerateFromTemplateAsync(string templatePath, DocumentContext context);

    /// <summary>
    /// Replaces tokens in DOCX document content.
    /// </summary>
    Task<DocumentResult> ReplaceTokensAsync(byte[] templateContent, Dictionary<string, string> tokens);
}
