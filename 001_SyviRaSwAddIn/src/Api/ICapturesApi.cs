/*
 * Declares a Refit client for the data captured under one project, grouped into models,
 * dimensions, features, custom properties, drawings, replacement models and file formats. Every
 * route is rooted at /api/projects/{projectId}/captures. Each group offers a GET list, a POST
 * create and a DELETE by id, and features and file formats can also be updated by PATCH. The list
 * calls for dimensions, features, custom properties, drawings and file formats take an optional
 * modelId, which Refit sends as a query parameter because it is not in the route. Reads and
 * creates return an ApiEnvelope, while deletes return a bare Task.
 */
using Refit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyviRa.SwAddIn.Api
{
    /// <summary>
    /// Refit supplies the implementation. Each {name} placeholder is filled from the parameter of
    /// that name, and the CancellationToken cancels the request rather than being sent.
    /// </summary>
    public interface ICapturesApi
    {
        // Models
        [Get("/api/projects/{projectId}/captures/models")]
        Task<ApiEnvelope<List<CapturedModelDto>>> GetModelsAsync(System.Guid projectId, CancellationToken ct = default);
        /// <summary>
        /// The new model travels as the JSON body, and the response wraps a single
        /// CapturedModelDto.
        /// </summary>
        [Post("/api/projects/{projectId}/captures/models")]
        Task<ApiEnvelope<CapturedModelDto>> CreateModelAsync(System.Guid projectId, [Body] CreateCapturedModelDto dto, CancellationToken ct = default);
        /// <summary>
        /// No body is read, and a non-success status surfaces as a Refit ApiException, which is the
        /// only sign of failure.
        /// </summary>
        [Delete("/api/projects/{projectId}/captures/models/{modelId}")]
        Task DeleteModelAsync(System.Guid projectId, System.Guid modelId, CancellationToken ct = default);

        // Dimensions
        [Get("/api/projects/{projectId}/captures/dimensions")]
        Task<ApiEnvelope<List<CapturedDimensionDto>>> GetDimensionsAsync(System.Guid projectId, System.Guid? modelId = null, CancellationToken ct = default);
        /// <summary>
        /// Only projectId is in the route, and the dimension to create is in the body.
        /// </summary>
        [Post("/api/projects/{projectId}/captures/dimensions")]
        Task<ApiEnvelope<CapturedDimensionDto>> CreateDimensionAsync(System.Guid projectId, [Body] CreateCapturedDimensionDto dto, CancellationToken ct = default);
        /// <summary>
        /// Removes one dimension by id within the given project.
        /// </summary>
        [Delete("/api/projects/{projectId}/captures/dimensions/{dimensionId}")]
        Task DeleteDimensionAsync(System.Guid projectId, System.Guid dimensionId, CancellationToken ct = default);

        // Features
        [Get("/api/projects/{projectId}/captures/features")]
        Task<ApiEnvelope<List<CapturedFeatureDto>>> GetFeaturesAsync(System.Guid projectId, System.Guid? modelId = null, CancellationToken ct = default);
        [Post("/api/projects/{projectId}/captures/features")]
        Task<ApiEnvelope<CapturedFeatureDto>> CreateFeatureAsync(System.Guid projectId, [Body] CreateCapturedFeatureDto dto, CancellationToken ct = default);
        /// <summary>
        /// The PATCH carries an UpdateFeatureDefaultRequest rather than a full feature, and the
        /// reply wraps the feature after the change.
        /// </summary>
        [Patch("/api/projects/{projectId}/captures/features/{featureId}")]
        Task<ApiEnvelope<CapturedFeatureDto>> UpdateFeatureDefaultAsync(System.Guid projectId, System.Guid featureId, [Body] UpdateFeatureDefaultRequest dto, CancellationToken ct = default);
        [Delete("/api/projects/{projectId}/captures/features/{featureId}")]
        Task DeleteFeatureAsync(System.Guid projectId, System.Guid featureId, CancellationToken ct = default);

        // Custom Properties
        [Get("/api/projects/{projectId}/captures/custom-properties")]
        Task<ApiEnvelope<List<CapturedCustomPropertyDto>>> GetCustomPropertiesAsync(System.Guid projectId, System.Guid? modelId = null, CancellationToken ct = default);
        [Post("/api/projects/{projectId}/captures/custom-properties")]
        Task<ApiEnvelope<CapturedCustomPropertyDto>> CreateCustomPropertyAsync(System.Guid projectId, [Body] CreateCapturedCustomPropertyDto dto, CancellationToken ct = default);
        [Delete("/api/projects/{projectId}/captures/custom-properties/{propertyId}")]
        Task DeleteCustomPropertyAsync(System.Guid projectId, System.Guid propertyId, CancellationToken ct = default);

        // Drawings
        [Get("/api/projects/{projectId}/captures/drawings")]
        Task<ApiEnvelope<List<CapturedDrawingDto>>> GetDrawingsAsync(System.Guid projectId, System.Guid? modelId = null, CancellationToken ct = default);
        [Post("/api/projects/{projectId}/captures/drawings")]
        Task<ApiEnvelope<CapturedDrawingDto>> CreateDrawingAsync(System.Guid projectId, [Body] CreateCapturedDrawingDto dto, CancellationToken ct = default);
        [Delete("/api/projects/{projectId}/captures/drawings/{drawingId}")]
        Task DeleteDrawingAsync(System.Guid projectId, System.Guid drawingId, CancellationToken ct = default);

        // Replacement Models
        [Get("/api/projects/{projectId}/captures/replacement-models")]
        Task<ApiEnvelope<List<CapturedReplacementModelDto>>> GetReplacementModelsAsync(System.Guid projectId, CancellationToken ct = default);
        /// <summary>
        /// Replacement models have no modelId filter on their list call, so this group is addressed
        /// by project alone.
        /// </summary>
        [Post("/api/projects/{projectId}/captures/replacement-models")]
        Task<ApiEnvelope<CapturedReplacementModelDto>> CreateReplacementModelAsync(System.Guid projectId, [Body] CreateCapturedReplacementModelDto dto, CancellationToken ct = default);
        [Delete("/api/projects/{projectId}/captures/replacement-models/{replacementId}")]
        Task DeleteReplacementModelAsync(System.Guid projectId, System.Guid replacementId, CancellationToken ct = default);

        // File Formats
        [Get("/api/projects/{projectId}/captures/file-formats")]
        Task<ApiEnvelope<List<CapturedFileFormatDto>>> GetFileFormatsAsync(System.Guid projectId, System.Guid? modelId = null, CancellationToken ct = default);
        [Post("/api/projects/{projectId}/captures/file-formats")]
        Task<ApiEnvelope<CapturedFileFormatDto>> CreateFileFormatAsync(System.Guid projectId, [Body] CreateCapturedFileFormatDto dto, CancellationToken ct = default);
        /// <summary>
        /// Unlike features, file formats are patched with their own UpdateCapturedFileFormatDto,
        /// and formatId is shared with the delete route below.
        /// </summary>
        [Patch("/api/projects/{projectId}/captures/file-formats/{formatId}")]
        Task<ApiEnvelope<CapturedFileFormatDto>> UpdateFileFormatAsync(System.Guid projectId, System.Guid formatId, [Body] UpdateCapturedFileFormatDto dto, CancellationToken ct = default);
        /// <summary>
        /// As with the other deletes, failure is reported only by exception.
        /// </summary>
        [Delete("/api/projects/{projectId}/captures/file-formats/{formatId}")]
        Task DeleteFileFormatAsync(System.Guid projectId, System.Guid formatId, CancellationToken ct = default);
    }
}
