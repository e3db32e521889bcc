/*
 * Declares the admin client's typed view of the SyviRa server API; Refit turns each attributed
 * method into one HTTP request. Braced route segments bind to parameters of the same name, [Body]
 * arguments become the serialized request content, and [Query] or otherwise unbound arguments go
 * into the query string. Methods marked [Multipart] send form parts named by AliasAs. Most calls
 * come back in the SyviRaApiResponse envelope, but the SQL profile, import, registration, license,
 * health, storage and rule-evaluation calls return plain types, and several deletes and saves
 * return a bare Task. All but login and health also name the bearer scheme per method, on top of
 * the interface-wide header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using SyviRa.Admin.Models;
using Refit;

namespace SyviRa.Admin.Services;

/// <summary>
/// Refit builds the implementation of this interface. Login and health carry no header of their own
/// because they are called before sign-in; the interface-wide one below reaches them as the bare
/// scheme, which AuthHttpMessageHandler replaces with the token or removes.
/// Refit leaves a bare "Bearer" scheme for an authorization handler on the HttpClient to fill in,
/// so every call here depends on that client being set up with a token source.
/// </summary>
[Headers("Authorization: Bearer")]
public interface ISyviRaApi
{
    // Catálogo Fusion
    [Post("/api/projects/{projectId}/fusion-catalog")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<SyviRa.Core.Cad.FusionCatalogStatus>> CreateFusionCatalogAsync(Guid projectId, [Body] SyviRa.Core.Cad.CreateFusionCatalogRequest request);

    /// <summary>
    /// Polls one catalog request by the project and request ids, returning the same
    /// FusionCatalogStatus type as create and cancel so a caller can follow one request through all
    /// three calls.
    /// </summary>
    [Get("/api/projects/{projectId}/fusion-catalog/{requestId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<SyviRa.Core.Cad.FusionCatalogStatus>> GetFusionCatalogAsync(Guid projectId, Guid requestId);

    /// <summary>
    /// Cancelling uses DELETE on the same route as the status read and still returns a
    /// FusionCatalogStatus rather than an empty body.
    /// </summary>
    [Delete("/api/projects/{projectId}/fusion-catalog/{requestId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<SyviRa.Core.Cad.FusionCatalogStatus>> CancelFusionCatalogAsync(Guid projectId, Guid requestId);

    // CAD Bindings
    [Put("/api/projects/{id}/cad-parameter-bindings")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> UpdateCadParameterBindingsAsync(Guid id, [Body] UpdateCadParameterBindingsRequest request);

    // Archivado de Master CAD
    [Multipart]
    [Post("/api/projects/{id}/cad-master")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CadMasterArchiveDto>> ArchiveCadMasterAsync(
        Guid id,
        [AliasAs("file")] StreamPart file,
        [AliasAs("cadEngine")] string cadEngine,
        [AliasAs("modelsPath")] string modelsPath);
    // Table Assignments
    [Get("/api/projects/{projectId}/tables/assignments")]
    [Headers("Authorization: Bearer")]
    Task<List<ProjectTableAssignment>> GetProjectTableAssignmentsAsync(Guid projectId);

    // Save Assignments
    /// <summary>
    /// No result body is read here; only the HTTP status shows whether the save succeeded.
    /// </summary>
    [Put("/api/projects/{projectId}/tables/assignments")]
    [Headers("Authorization: Bearer")]
    Task SaveProjectTableAssignmentsAsync(Guid projectId, [Body] List<ProjectTableAssignment> assignments);

    // SQL connection profiles + lookup-table import
    [Get("/api/sql-connection-profiles")]
    [Headers("Authorization: Bearer")]
    Task<List<SyviRa.Admin.Views.SqlProfileSummary>> GetSqlProfilesAsync();

    /// <summary>
    /// The profile name travels as a query value (?name=...) and not as a path segment, so Refit
    /// escapes it and names with spaces or slashes still reach this route.
    /// </summary>
    [Get("/api/sql-connection-profiles/profile")]
    [Headers("Authorization: Bearer")]
    Task<SyviRa.Admin.Views.SqlConnectionProfile> GetSqlProfileAsync([Query] string name);

    /// <summary>
    /// Uses the same collection route as the listing and the delete, told apart only by HTTP
    /// method; no body is read back, so a refused save shows up only as a non-success status.
    /// </summary>
    [Post("/api/sql-connection-profiles")]
    [Headers("Authorization: Bearer")]
    Task SaveSqlProfileAsync([Body] SyviRa.Admin.Views.SqlConnectionProfile profile);

    /// <summary>
    /// Identifies the profile by the same name query value that GetSqlProfileAsync uses.
    /// </summary>
    [Delete("/api/sql-connection-profiles")]
    [Headers("Authorization: Bearer")]
    Task DeleteSqlProfileAsync([Query] string name);

    /// <summary>
    /// Uses POST because the connection details travel in the body; the result is a flat list of
    /// database names.
    /// </summary>
    [Post("/api/lookup-table-import/databases")]
    [Headers("Authorization: Bearer")]
    Task<List<string>> GetImportDatabasesAsync([Body] SyviRa.Admin.Views.SqlImportConnection connection);

    /// <summary>
    /// Takes the same SqlImportConnection body as the database listing but returns SqlImportTable
    /// descriptors instead of plain names.
    /// </summary>
    [Post("/api/lookup-table-import/tables")]
    [Headers("Authorization: Bearer")]
    Task<List<SyviRa.Admin.Views.SqlImportTable>> GetImportTablesAsync([Body] SyviRa.Admin.Views.SqlImportConnection connection);

    /// <summary>
    /// Despite the Read prefix, this posts to the import route, and its SqlImportResult has no
    /// envelope.
    /// </summary>
    [Post("/api/lookup-table-import/import")]
    [Headers("Authorization: Bearer")]
    Task<SyviRa.Admin.Views.SqlImportResult> ReadImportTableAsync([Body] SyviRa.Admin.Views.SqlImportConnection connection);

    // Customer registration
    [Post("/api/admin/customer-registration/databases")]
    [Headers("Authorization: Bearer")]
    Task<List<string>> GetRegistrationDatabasesAsync([Body] RegistrationConnection connection);

    /// <summary>
    /// Registration calls return plain DTOs without the SyviRaApiResponse wrapper, so callers
    /// read the payload directly. Refit raises ApiException on a non-success status.
    /// </summary>
    [Get("/api/admin/customer-registration/connection")]
    [Headers("Authorization: Bearer")]
    Task<RegistrationConnection> GetRegistrationConnectionAsync();

    /// <summary>
    /// Sends back the same RegistrationConnection shape that the GET above returns and that the
    /// databases call posts, so a loaded connection can be edited and saved as is.
    /// </summary>
    [Put("/api/admin/customer-registration/connection")]
    [Headers("Authorization: Bearer")]
    Task<RegistrationMessage> SaveRegistrationConnectionAsync([Body] RegistrationConnection connection);

    /// <summary>
    /// Lists directory objects from the saved registration connection; nothing identifying the
    /// connection is sent in this request.
    /// </summary>
    [Get("/api/admin/customer-registration/objects")]
    [Headers("Authorization: Bearer")]
    Task<List<RegistrationDirectoryObject>> GetRegistrationObjectsAsync();

    /// <summary>
    /// Uses POST because the column request needs a body; each entry is a
    /// RegistrationDirectoryColumn.
    /// </summary>
    [Post("/api/admin/customer-registration/columns")]
    [Headers("Authorization: Bearer")]
    Task<List<RegistrationDirectoryColumn>> GetRegistrationColumnsAsync([Body] RegistrationColumnsRequest request);

    /// <summary>
    /// Reading returns CustomerRegistrationSettingsResponse while saving sends
    /// CustomerRegistrationSettings, so the two shapes are not interchangeable without mapping.
    /// </summary>
    [Get("/api/admin/customer-registration")]
    [Headers("Authorization: Bearer")]
    Task<CustomerRegistrationSettingsResponse> GetCustomerRegistrationAsync();

    /// <summary>
    /// The reply is a RegistrationMessage rather than the saved settings, so a caller that needs
    /// the stored values must read them again.
    /// </summary>
    [Put("/api/admin/customer-registration")]
    [Headers("Authorization: Bearer")]
    Task<RegistrationMessage> SaveCustomerRegistrationAsync([Body] CustomerRegistrationSettings settings);

    /// <summary>
    /// Posts a test request to its own route and returns a RegistrationMessage like the save calls.
    /// </summary>
    [Post("/api/admin/customer-registration/test")]
    [Headers("Authorization: Bearer")]
    Task<RegistrationMessage> TestCustomerRegistrationAsync([Body] CustomerRegistrationTestRequest request);

    // License
    [Get("/api/license")]
    [Headers("Authorization: Bearer")]
    Task<LicenseStatus> GetLicenseStatusAsync();

    /// <summary>
    /// Activation returns its own result type. Unlike most calls here, it has no
    /// SyviRaApiResponse envelope.
    /// </summary>
    [Post("/api/license/activate")]
    [Headers("Authorization: Bearer")]
    Task<LicenseActivationResult> ActivateLicenseAsync([Body] ActivateLicenseRequest request);

    // Health
    [Get("/api/health")]
    Task<ApiHealthResponse> GetHealthAsync();

    // Diagnóstico de la configuración de almacenamiento
    [Get("/api/health/storage-config")]
    [Headers("Authorization: Bearer")]
    Task<StorageConfigResponse> GetStorageConfigAsync();

    // Auth
    [Post("/api/auth/login")]
    Task<SyviRaApiResponse<LoginResponse>> LoginAsync([Body] LoginRequest request);

    /// <summary>
    /// Returns the user that the current bearer token belongs to, so it only yields a user once a
    /// token has been obtained.
    /// </summary>
    [Get("/api/auth/me")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserInfo>> GetMeAsync();

    // Users
    [Get("/api/auth/users")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserDto>>> GetAllUsersAsync();

    /// <summary>
    /// User ids are strings here, unlike the Guid ids of projects and groups; Refit escapes the
    /// string into the path.
    /// </summary>
    [Get("/api/auth/users/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserDto>> GetUserByIdAsync(string id);

    /// <summary>
    /// Registration sits under the auth routes next to login but, unlike login, names the bearer
    /// header.
    /// </summary>
    [Post("/api/auth/register")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserDto>> RegisterUserAsync([Body] RegisterRequest request);

    /// <summary>
    /// The same string id goes into the path, while the changes travel in the body.
    /// </summary>
    [Put("/api/auth/users/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserDto>> UpdateUserAsync(string id, [Body] UpdateUserRequest request);

    /// <summary>
    /// The envelope payload is typed as object, so callers can rely only on the envelope fields.
    /// </summary>
    [Delete("/api/auth/users/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<object>> DeleteUserAsync(string id);

    /// <summary>
    /// Returns the user's memberships as a list of UserGroupMembershipDto.
    /// </summary>
    [Get("/api/auth/users/{id}/memberships")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupMembershipDto>>> GetUserMembershipsAsync(string id);

    /// <summary>
    /// PUT sends the whole SetUserMembershipsRequest and returns the membership list that results
    /// from it.
    /// </summary>
    [Put("/api/auth/users/{id}/memberships")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupMembershipDto>>> SetUserMembershipsAsync(string id, [Body] SetUserMembershipsRequest request);

    // Projects
    [Get("/api/projects")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<PagedProjectsResult>> GetProjectsAsync([Query] Guid? groupId = null, [Query] int pageNumber = 1, [Query] int pageSize = 100);

    /// <summary>
    /// The project Guid is placed in the path; the single ProjectDto comes back in the envelope.
    /// </summary>
    [Get("/api/projects/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> GetProjectByIdAsync(Guid id);

    /// <summary>
    /// Creates a project from the request body and returns it as a ProjectDto.
    /// </summary>
    [Post("/api/projects")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> CreateProjectAsync([Body] CreateProjectRequest request);

    /// <summary>
    /// Returns the project as stored after the update, in the same ProjectDto shape as the read.
    /// </summary>
    [Put("/api/projects/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> UpdateProjectAsync(Guid id, [Body] UpdateProjectRequest request);

    /// <summary>
    /// Publishing needs a PublishProjectRequest body, while unpublishing below sends none.
    /// </summary>
    [Post("/api/projects/{id}/publish")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> PublishProjectAsync(Guid id, [Body] PublishProjectRequest request);

    /// <summary>
    /// projectId has no [Query] attribute, but because it is not in the route Refit still sends it
    /// as a query value, and leaves it off when null.
    /// </summary>
    [Get("/api/publication-quota")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<PublicationQuota>> GetPublicationQuotaAsync(Guid? projectId = null);

    /// <summary>
    /// Takes only the id, with no body, and returns the updated ProjectDto.
    /// </summary>
    [Post("/api/projects/{id}/unpublish")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> UnpublishProjectAsync(Guid id);

    /// <summary>
    /// Sends the image as a multipart form part named "file"; the envelope carries a string result.
    /// </summary>
    [Multipart]
    [Post("/api/projects/{id}/icon")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<string>> UploadProjectIconAsync(Guid id,
        [AliasAs("file")] StreamPart file);

    /// <summary>
    /// force defaults to false and is always sent as a query value, since a bool is never null.
    /// </summary>
    [Delete("/api/projects/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<object>> DeleteProjectAsync(Guid id, [Query] bool force = false);

    // Work Spaces
    [Multipart]
    [Post("/api/groups/{id}/icon")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<string>> UploadWorkspaceIconAsync(Guid id,
        [AliasAs("file")] StreamPart file);

    /// <summary>
    /// The recent flag goes out as a query value and is false unless the caller sets it.
    /// </summary>
    [Get("/api/groups")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<WorkspaceListItemDto>>> GetWorkspacesAsync([Query] bool recent = false);

    /// <summary>
    /// Workspaces live under the groups routes, separate from the user groups routes further down.
    /// </summary>
    [Get("/api/groups/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<WorkspaceDto>> GetWorkspaceByIdAsync(Guid id);

    /// <summary>
    /// Creates a workspace from the request body and returns it as a WorkspaceDto.
    /// </summary>
    [Post("/api/groups")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<WorkspaceDto>> CreateWorkspaceAsync([Body] CreateWorkspaceRequest request);

    /// <summary>
    /// The id goes into the path and the changes go into the body; the stored WorkspaceDto comes
    /// back.
    /// </summary>
    [Put("/api/groups/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<WorkspaceDto>> UpdateWorkspaceAsync(Guid id, [Body] UpdateWorkspaceRequest request);

    /// <summary>
    /// Unlike DeleteProjectAsync, this returns a bare Task, so no envelope message reaches the
    /// caller.
    /// </summary>
    [Delete("/api/groups/{id}")]
    [Headers("Authorization: Bearer")]
    Task DeleteWorkspaceAsync(Guid id, [Query] bool force = false);

    /// <summary>
    /// Returns one WorkspaceProjectAccessDto per entry for the given workspace.
    /// </summary>
    [Get("/api/groups/{id}/project-access")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<WorkspaceProjectAccessDto>>> GetWorkspaceProjectAccessAsync(Guid id);

    /// <summary>
    /// Replaces the access list with the request body and returns the list as it stands afterwards.
    /// </summary>
    [Put("/api/groups/{id}/project-access")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<WorkspaceProjectAccessDto>>> SetWorkspaceProjectAccessAsync(Guid id, [Body] SetWorkspaceProjectAccessRequest request);

    // User Groups
    [Get("/api/usergroups")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupListItemDto>>> GetUserGroupsAsync();

    /// <summary>
    /// Reads a single user group by its Guid.
    /// </summary>
    [Get("/api/usergroups/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserGroupDto>> GetUserGroupByIdAsync(Guid id);

    /// <summary>
    /// Creates a user group from the request body and returns it as a UserGroupDto.
    /// </summary>
    [Post("/api/usergroups")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserGroupDto>> CreateUserGroupAsync([Body] CreateUserGroupRequest request);

    /// <summary>
    /// Returns the group as stored after the update.
    /// </summary>
    [Put("/api/usergroups/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<UserGroupDto>> UpdateUserGroupAsync(Guid id, [Body] UpdateUserGroupRequest request);

    /// <summary>
    /// Returns a bare Task, so a failed delete is seen only through the HTTP status.
    /// </summary>
    [Delete("/api/usergroups/{id}")]
    [Headers("Authorization: Bearer")]
    Task DeleteUserGroupAsync(Guid id);

    /// <summary>
    /// Lists the group's members.
    /// </summary>
    [Get("/api/usergroups/{id}/members")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupMemberDto>>> GetUserGroupMembersAsync(Guid id);

    /// <summary>
    /// Sets the member list from the request body and returns the resulting members.
    /// </summary>
    [Put("/api/usergroups/{id}/members")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupMemberDto>>> SetUserGroupMembersAsync(Guid id, [Body] SetUserGroupMembersRequest request);

    /// <summary>
    /// Lists the projects linked to the group.
    /// </summary>
    [Get("/api/usergroups/{id}/projects")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupProjectDto>>> GetUserGroupProjectsAsync(Guid id);

    /// <summary>
    /// Sets the project links from the request body and returns the resulting list.
    /// </summary>
    [Put("/api/usergroups/{id}/projects")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<UserGroupProjectDto>>> SetUserGroupProjectsAsync(Guid id, [Body] SetUserGroupProjectsRequest request);

    // Lookup Tables
    [Get("/api/lookuptables/{id}/sql/live")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<LookupTableDto>> GetLiveTableAsync(int id);

    // SQL backing source of a lookup table
    [Get("/api/lookuptables/{id}/sql/source")]
    [Headers("Authorization: Bearer")]
    Task<SyviRa.Admin.Views.SqlTableSourceInfo> GetTableSqlSourceAsync(int id);

    /// <summary>
    /// Links the table to the SQL connection in the body and returns the updated source info
    /// without an envelope.
    /// </summary>
    [Put("/api/lookuptables/{id}/sql/source")]
    [Headers("Authorization: Bearer")]
    Task<SyviRa.Admin.Views.SqlTableSourceInfo> LinkTableSqlSourceAsync(int id,
        [Body] SyviRa.Admin.Views.SqlImportConnection connection);

    /// <summary>
    /// Writes edited rows via SqlTableEditRequest and returns the table in the envelope, unlike the
    /// source calls next to it.
    /// </summary>
    [Put("/api/lookuptables/{id}/sql/data")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<LookupTableDto>> SaveTableSqlDataAsync(int id,
        [Body] SyviRa.Admin.Views.SqlTableEditRequest request);

    /// <summary>
    /// Lookup tables use int ids, unlike the Guid ids of projects and groups.
    /// </summary>
    [Get("/api/lookuptables")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<LookupTableDto>>> GetAllLookupTablesAsync();

    /// <summary>
    /// The int id is placed in the path.
    /// </summary>
    [Get("/api/lookuptables/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<LookupTableDto>> GetLookupTableByIdAsync(int id);

    /// <summary>
    /// Creates a lookup table from the request body and returns it as a LookupTableDto.
    /// </summary>
    [Post("/api/lookuptables")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<LookupTableDto>> CreateLookupTableAsync([Body] CreateLookupTableRequest request);

    /// <summary>
    /// Returns the table as stored after the update.
    /// </summary>
    [Put("/api/lookuptables/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<LookupTableDto>> UpdateLookupTableAsync(int id, [Body] UpdateLookupTableRequest request);

    /// <summary>
    /// The envelope payload is typed as object, so only its envelope fields are useful.
    /// </summary>
    [Delete("/api/lookuptables/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<object>> DeleteLookupTableAsync(int id);

    // CAD Capture (master + dimensions + features)
    [Get("/api/projects/{projectId}/captures/models")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<CapturedModelDto>>> GetCapturedModelsAsync(Guid projectId);

    // Resolves the project's master model, optionally for a given document type.
    [Get("/api/projects/{projectId}/captures/models/master")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CapturedModelDto>> GetMasterModelAsync(Guid projectId,
        [Query] string? documentType = null);

    // Registers a captured document into a project.
    [Post("/api/projects/{projectId}/captures/models")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CapturedModelDto>> RegisterMasterModelAsync(Guid projectId,
        [Body] CreateCapturedModelDto dto);

    /// <summary>
    /// modelId narrows the list to one captured model; when it is null Refit omits it from the
    /// query string.
    /// </summary>
    [Get("/api/projects/{projectId}/captures/dimensions")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<CapturedDimensionDto>>> GetCapturedDimensionsAsync(Guid projectId,
        [Query] Guid? modelId = null);

    /// <summary>
    /// Filters by the same optional modelId as the dimension listing.
    /// </summary>
    [Get("/api/projects/{projectId}/captures/features")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<CapturedFeatureDto>>> GetCapturedFeaturesAsync(Guid projectId,
        [Query] Guid? modelId = null);

    /// <summary>
    /// Uses PATCH to change only the default value of one dimension, named by its id in the path.
    /// </summary>
    [Patch("/api/projects/{projectId}/captures/dimensions/{dimensionId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CapturedDimensionDto>> UpdateDimensionDefaultAsync(Guid projectId,
        Guid dimensionId, [Body] UpdateDimensionDefaultRequest request);

    /// <summary>
    /// Returns a bare Task, with no envelope message.
    /// </summary>
    [Delete("/api/projects/{projectId}/captures/dimensions/{dimensionId}")]
    [Headers("Authorization: Bearer")]
    Task DeleteCapturedDimensionAsync(Guid projectId, Guid dimensionId);

    /// <summary>
    /// Uses PATCH to change only the default value of one feature.
    /// </summary>
    [Patch("/api/projects/{projectId}/captures/features/{featureId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CapturedFeatureDto>> UpdateFeatureDefaultAsync(Guid projectId,
        Guid featureId, [Body] UpdateFeatureDefaultRequest request);

    // Custom properties
    [Get("/api/projects/{projectId}/captures/custom-properties")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<CapturedCustomPropertyDto>>> GetCapturedCustomPropertiesAsync(Guid projectId,
        [Query] Guid? modelId = null);

    /// <summary>
    /// Uses PATCH to change only the default value of one custom property.
    /// </summary>
    [Patch("/api/projects/{projectId}/captures/custom-properties/{propertyId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<CapturedCustomPropertyDto>> UpdateCustomPropertyDefaultAsync(Guid projectId,
        Guid propertyId, [Body] UpdateCustomPropertyDefaultRequest request);

    /// <summary>
    /// Lists the project's variables.
    /// </summary>
    [Get("/api/projects/{projectId}/variables")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<VariableDto>>> GetVariablesAsync(Guid projectId);

    /// <summary>
    /// Creates a variable in the project from the request body.
    /// </summary>
    [Post("/api/projects/{projectId}/variables")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<VariableDto>> CreateVariableAsync(Guid projectId,
        [Body] CreateVariableRequest request);

    /// <summary>
    /// Both the project id and the variable id go into the path.
    /// </summary>
    [Put("/api/projects/{projectId}/variables/{variableId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<VariableDto>> UpdateVariableAsync(Guid projectId, Guid variableId,
        [Body] UpdateVariableRequest request);

    /// <summary>
    /// Returns a bare Task, with no envelope message.
    /// </summary>
    [Delete("/api/projects/{projectId}/variables/{variableId}")]
    [Headers("Authorization: Bearer")]
    Task DeleteVariableAsync(Guid projectId, Guid variableId);

    /// <summary>
    /// Paging defaults to page 1 with 20 items; note that projectId comes before status here, the
    /// reverse of GetJobsAsync, so positional callers must watch the order.
    /// </summary>
    [Get("/api/model-instances")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<PagedModelInstancesResult>> GetModelInstancesAsync(
        [Query] int pageNumber = 1,
        [Query] int pageSize = 20,
        [Query] Guid? projectId = null,
        [Query] int? status = null);

    /// <summary>
    /// Returns a bare Task, with no envelope message.
    /// </summary>
    [Delete("/api/model-instances/{id}")]
    [Headers("Authorization: Bearer")]
    Task DeleteModelInstanceAsync(Guid id);

    /// <summary>
    /// Posts with no body; the envelope payload is typed as object.
    /// </summary>
    [Post("/api/model-instances/{id}/retry")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<object>> RetryModelInstanceAsync(Guid id);

    /// <summary>
    /// Paging defaults match the model-instance listing, but status comes before projectId, so
    /// positional arguments do not carry over between the two methods.
    /// </summary>
    [Get("/api/jobs")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<PagedJobsResult>> GetJobsAsync(
        [Query] int pageNumber = 1,
        [Query] int pageSize = 20,
        [Query] int? status = null,
        [Query] Guid? projectId = null);

    /// <summary>
    /// Returns a JobSummary in the envelope and takes no filters.
    /// </summary>
    [Get("/api/jobs/summary")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<JobSummary>> GetJobsSummaryAsync();

    /// <summary>
    /// timeoutMinutes is always sent and defaults to 30; the envelope carries an int result.
    /// </summary>
    [Post("/api/jobs/recover-stuck")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<int>> RecoverStuckJobsAsync([Query] int timeoutMinutes = 30);

    // Document Templates
    [Get("/api/documents/templates")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<DocumentTemplateDto>>> GetDocumentTemplatesAsync(
        [Query] bool includeInactive = false);

    /// <summary>
    /// Reads a single template by its Guid.
    /// </summary>
    [Get("/api/documents/templates/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<DocumentTemplateDto>> GetDocumentTemplateAsync(Guid id);

    /// <summary>
    /// Creates a template from the request body and returns it as a DocumentTemplateDto.
    /// </summary>
    [Post("/api/documents/templates")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<DocumentTemplateDto>> CreateDocumentTemplateAsync(
        [Body] CreateDocumentTemplateRequest request);

    /// <summary>
    /// Returns the template as stored after the update.
    /// </summary>
    [Put("/api/documents/templates/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<DocumentTemplateDto>> UpdateDocumentTemplateAsync(Guid id,
        [Body] UpdateDocumentTemplateRequest request);

    /// <summary>
    /// Unlike the other deletes, the envelope payload here is a bool.
    /// </summary>
    [Delete("/api/documents/templates/{id}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<bool>> DeleteDocumentTemplateAsync(Guid id);

    /// <summary>
    /// Reads the project's template selection as a ProjectDocumentTemplatesResponse.
    /// </summary>
    [Get("/api/projects/{id}/document-templates")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDocumentTemplatesResponse>> GetProjectDocumentTemplatesAsync(Guid id);

    /// <summary>
    /// Sends the new selection and gets back the same response type as the read.
    /// </summary>
    [Put("/api/projects/{id}/document-templates")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDocumentTemplatesResponse>> SetProjectDocumentTemplatesAsync(Guid id,
        [Body] SetProjectDocumentTemplatesRequest request);

    // Rule engine
    /// <summary>
    /// This returns the result type directly rather than the shared response wrapper, so callers
    /// read no success flag or message.
    /// </summary>
    [Post("/api/rules/evaluate")]
    [Headers("Authorization: Bearer")]
    Task<RuleEvaluationResult> EvaluateRulesAsync([Body] RuleEvaluationRequest request);

    /// <summary>
    /// Lists the dimension rules stored for the project.
    /// </summary>
    [Get("/api/projects/{projectId}/dimension-rules")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<List<DimensionRuleDto>>> GetDimensionRulesAsync(Guid projectId);

    /// <summary>
    /// Uses PUT keyed by dimensionId in the path, so the same call creates or replaces the rule for
    /// that dimension.
    /// </summary>
    [Put("/api/projects/{projectId}/dimension-rules/{dimensionId}")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<DimensionRuleDto>> UpsertDimensionRuleAsync(Guid projectId,
        Guid dimensionId, [Body] UpsertDimensionRuleRequest request);

    /// <summary>
    /// The request body is optional and defaults to null, so a caller can start a test without
    /// building a TestRulesRequest.
    /// </summary>
    [Post("/api/projects/{projectId}/dimension-rules/test")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<TestRulesResult>> TestDimensionRulesAsync(Guid projectId,
        [Body] TestRulesRequest? request = null);
}
