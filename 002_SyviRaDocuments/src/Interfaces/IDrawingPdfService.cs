using SyviRa.Documents.Models;

namespace SyviRa.Documents.Interfaces;

/// <summary>
/// Renders a drawing template against a context into a PDF.
/// </summary>
public interface IDrawingPdfService
{
    /// <summary>
    /// Takes the template content itself, not a path, and can be cancelled.
    /// </summary>
    Task<DocumentResult> GenerateAsync(string templateContent, DocumentContext context, CancellationToken cancellationToken = default);
}
