/*
 * Declares asynchronous PDF generation: one method renders given template content with a context,
 * and three others take only the context.
 */
using SyviRa.Documents.Models;

namespace SyviRa.Documents.Interfaces;

public interface IPdfDocumentService
{
    Task<DocumentResult> GenerateFromTemplateAsync(string templateContent, DocumentContext context);
    Task<DocumentResult> GenerateQuoteAsync(DocumentContext context);
    Task<DocumentResult> GenerateTechnicalSheetAsync(DocumentContext context);
    Task<DocumentResult> GenerateBomAsync(DocumentContext context);
}
