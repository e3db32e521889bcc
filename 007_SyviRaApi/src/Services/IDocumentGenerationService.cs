/*
 * Declares one async operation that generates documents for a single model instance and returns an
 * integer.
 */
namespace SyviRa.Api.Services;

public interface IDocumentGenerationService
{
    Task<int> GenerateForInstanceAsync(
        Guid modelInstanceId,
        string createdBy,
        string? outputFolder = null,
        IReadOnlyCollection<string>? generatedFiles = null,
        CancellationToken cancellationToken = default);
}
