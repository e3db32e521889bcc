/*
 * Declares the Refit client for the SyviRa API: login, claiming and completing Fusion catalog
 * work, the generation job lifecycle, and reads of model instances, project captures and project
 * output settings. Every endpoint except login carries a bare Bearer authorization header, so the
 * token must be supplied through the client's Refit setup. Most calls return ApiResponse, which
 * lets callers inspect the status and error instead of catching exceptions.
 */
using SyviRa.Core.Cad;
using Refit;

namespace SyviRa.SwWorker.Services;

using SyviRa.SwWorker.Models;

public interface ISyviRaApiClient
{
    /// <summary>
    /// The body is nullable, so a successful response may carry no work.
    /// </summary>
    [Post("/api/fusion-catalog/claim")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<FusionCatalogWork?>> ClaimFusionCatalogAsync(
        [Body] ClaimFusionCatalogRequest request,
        CancellationToken cancellationToken);

    [Post("/api/fusion-catalog/{requestId}/complete")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<bool>> CompleteFusionCatalogAsync(
        Guid requestId,
        [Body] CompleteFusionCatalogRequest request,
        CancellationToken cancellationToken);

    /// <summary>
    /// The only call here without the Bearer header.
    /// </summary>
    [Post("/api/auth/login")]
    Task<ApiResponse<LoginResponse>> LoginAsync([Body] LoginRequest request);

    /// <summary>
    /// The default limit of 5 equals the default of JobPollingOptions.BatchSize.
    /// </summary>
    [Get("/api/jobs/pending")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<GenerationJob>>> GetPendingJobsAsync([Query] int limit = 5);

    /// <summary>
    /// Start, complete, fail and heartbeat each send an X-Execution-Id header, so one Guid can tag
    /// every call made for a single run of a job.
    /// </summary>
    [Post("/api/jobs/{id}/start")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<GenerationJob>> StartJobAsync(Guid id, [Header("X-Execution-Id")] Guid executionId);

    [Post("/api/jobs/{id}/complete")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<GenerationJob>> CompleteJobAsync(Guid id, [Body] JobCompletionRequest request, [Header("X-Execution-Id")] Guid executionId);

    [Post("/api/jobs/{id}/fail")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<GenerationJob>> FailJobAsync(Guid id, [Body] JobFailureRequest request, [Header("X-Execution-Id")] Guid executionId);

    [Get("/api/model-instances/{id}")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<ModelInstanceDetail>> GetModelInstanceAsync(Guid id);

    [Get("/api/projects/{projectId}/captures/models/master")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<CapturedMasterDto?>> GetMasterModelAsync(Guid projectId, [Query] string? documentType = null);

    [Get("/api/projects/{projectId}/captures/dimensions")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<DimensionInfoDto>>> GetDimensionsAsync(Guid projectId);

    [Get("/api/projects/{projectId}/captures/custom-properties")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<CustomPropertyInfoDto>>> GetCustomPropertiesAsync(Guid projectId);

    [Get("/api/projects/{projectId}/captures/features")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<FeatureInfoDto>>> GetFeaturesAsync(Guid projectId);

    [Get("/api/projects/{projectId}/captures/file-formats")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<FileFormatInfoDto>>> GetFileFormatsAsync(Guid projectId);

    [Get("/api/projects/{projectId}/captures/replacement-models")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<List<ReplacementModelInfoDto>>> GetReplacementModelsAsync(Guid projectId);

    [Get("/api/projects/{projectId}")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<ProjectOutputSettingsDto?>> GetProjectAsync(Guid projectId);

    /// <summary>
    /// Returns a plain Task rather than ApiResponse, so under Refit a non-success status throws
    /// ApiException; it is also the only job call that takes a cancellation token.
    /// </summary>
    [Post("/api/jobs/{id}/heartbeat")]
    [Headers("Authorization: Bearer")]
    Task HeartbeatAsync(Guid id, [Header("X-Execution-Id")] Guid executionId, CancellationToken cancellationToken);

    /// <summary>
    /// The default of 30 minutes equals the default of JobPollingOptions.StuckJobTimeoutMinutes.
    /// </summary>
    [Post("/api/jobs/recover-stuck")]
    [Headers("Authorization: Bearer")]
    Task<ApiResponse<int>> RecoverStuckJobsAsync([Query] int timeoutMinutes = 30);
}
