using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using SyviRa.Admin.Models;
using Refit;

namespace SyviRa.Admin.Services;

/// <summary>
/// Refit leaves a bare "Bearer" scheme for an authorization handler on the HttpClient to fill in,
/// so every call here depends on that client being set up with a token source.
/// </summary>
[Headers("Authorization: Bearer")]
public interface ISyviRaApi
{
    [Post("/api/groups")]
    Task<SyviRaApiResponse<WorkspaceDto>> CreateWorkspaceAsync([Body] CreateWorkspaceRequest request);

    [Post("/api/usergroups")]
    Task<SyviRaApiResponse<UserGroupDto>> CreateUserGroupAsync([Body] CreateUserGroupRequest request);

    [Post("/api/lookuptables")]
    Task<SyviRaApiResponse<LookupTableDto>> CreateLookupTableAsync([Body] CreateLookupTableRequest request);

    [Post("/api/projects/{projectId}/captures/models")]
    Task<SyviRaApiResponse<CapturedModelDto>> RegisterMasterModelAsync(System.Guid projectId, [Body] CreateCapturedModelDto dto);

    [Post("/api/projects/{projectId}/variables")]
    Task<SyviRaApiResponse<VariableDto>> CreateVariableAsync(System.Guid projectId, [Body] CreateVariableRequest request);

    [Post("/api/model-instances/{id}/retry")]
    Task<SyviRaApiResponse<object>> RetryModelInstanceAsync(System.Guid id);

    /// <summary>
    /// timeoutMinutes has no attribute, so Refit sends it as a query string value, and it defaults
    /// to 30 when the caller omits it.
    /// </summary>
    [Post("/api/jobs/recover-stuck")]
    Task<SyviRaApiResponse<int>> RecoverStuckJobsAsync(int timeoutMinutes = 30);

    [Post("/api/documents/templates")]
    Task<SyviRaApiResponse<DocumentTemplateDto>> CreateDocumentTemplateAsync([Body] CreateDocumentTemplateRequest request);
    
    /// <summary>
    /// This returns the result type directly rather than the shared response wrapper, so callers
    /// read no success flag or message.
    /// </summary>
    [Post("/api/rules/evaluate")]
    Task<RuleEvaluationResult> EvaluateRulesAsync([Body] RuleEvaluationRequest request);

    [Post("/api/projects/{projectId}/dimension-rules/test")]
    Task<SyviRaApiResponse<TestRulesResult>> TestDimensionRulesAsync(System.Guid projectId, [Body] TestRulesRequest request);

    [Put("/api/projects/{id}/cad-parameter-bindings")]
    Task<SyviRaApiResponse<ProjectDto>> UpdateCadParameterBindingsAsync(System.Guid id, [Body] UpdateCadParameterBindingsRequest request);

    /// <summary>
    /// No result body is read here; only the HTTP status shows whether the save succeeded.
    /// </summary>
    [Put("/api/projects/{projectId}/tables/assignments")]
    Task SaveProjectTableAssignmentsAsync(System.Guid projectId, [Body] List<ProjectTableAssignment> assignments);

    [Put("/api/admin/customer-registration/connection")]
    Task<RegistrationMessage> SaveRegistrationConnectionAsync([Body] RegistrationConnection connection);
}
