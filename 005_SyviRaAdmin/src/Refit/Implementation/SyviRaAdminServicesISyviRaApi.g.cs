namespace Refit.Implementation {
    internal static partial class GeneratedSyviRa_Admin {
        sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi {
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<bool>> DeleteDocumentTemplateAsync(global::System.Guid id)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, (!____formatUsesDefault) ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/documents/templates/{id}", ____settings.AllowUnmatchedRouteParameters, (25, 29) /* "id..}" */, global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) : global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/documents/templates/{id}", ____settings.AllowUnmatchedRouteParameters, (25, 29) /* "id..}" */, id), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteDocumentTemplateAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/documents/templates/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<bool>, global::SyviRa.Admin.Models.SyviRaApiResponse<bool>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>> GetFusionCatalogAsync(global::System.Guid projectId, global::System.Guid requestId)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/fusion-catalog/{requestId}", ____settings.AllowUnmatchedRouteParameters, (14, 25) /* "projectId..}" */, ____formatUsesDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(projectId, (string)null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)), (41, 52) /* "requestId..}" */, ____formatUsesDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(requestId, (string)null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, requestId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetFusionCatalogAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/fusion-catalog/{requestId}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { projectId, requestId });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.ProjectTableAssignment>> GetProjectTableAssignmentsAsync(global::System.Guid projectId)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, (!____formatUsesDefault) ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/tables/assignments", ____settings.AllowUnmatchedRouteParameters, (14, 25) /* "projectId..}" */, global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) : global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/tables/assignments", ____settings.AllowUnmatchedRouteParameters, (14, 25) /* "projectId..}" */, projectId), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetProjectTableAssignmentsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/tables/assignments");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { projectId });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.ProjectTableAssignment>, global::System.Collections.Generic.List<global::SyviRa.Admin.Models.ProjectTableAssignment>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlProfileSummary>> GetSqlProfilesAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/sql-connection-profiles", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetSqlProfilesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/sql-connection-profiles");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlProfileSummary>, global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlProfileSummary>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Views.SqlConnectionProfile> GetSqlProfileAsync(string name)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____queryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/sql-connection-profiles/profile", false);
                if (name != null)
                {
                    ____queryBuilder.AddPreEscapedKey("name", ____formatUsesDefault ? name : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, name, ______nameAttributeProvider0, typeof(string)), false);
                }
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____queryBuilder.Build(), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetSqlProfileAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/sql-connection-profiles/profile");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { name });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Views.SqlConnectionProfile, global::SyviRa.Admin.Views.SqlConnectionProfile>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.RegistrationConnection> GetRegistrationConnectionAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/admin/customer-registration/connection", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetRegistrationConnectionAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/admin/customer-registration/connection");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.RegistrationConnection, global::SyviRa.Admin.Models.RegistrationConnection>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryObject>> GetRegistrationObjectsAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/admin/customer-registration/objects", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetRegistrationObjectsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/admin/customer-registration/objects");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryObject>, global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryObject>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.CustomerRegistrationSettingsResponse> GetCustomerRegistrationAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/admin/customer-registration", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetCustomerRegistrationAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/admin/customer-registration");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.CustomerRegistrationSettingsResponse, global::SyviRa.Admin.Models.CustomerRegistrationSettingsResponse>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.LicenseStatus> GetLicenseStatusAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/license", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetLicenseStatusAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/license");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.LicenseStatus, global::SyviRa.Admin.Models.LicenseStatus>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.ApiHealthResponse> GetHealthAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/health", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetHealthAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/health");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.ApiHealthResponse, global::SyviRa.Admin.Models.ApiHealthResponse>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.StorageConfigResponse> GetStorageConfigAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/health/storage-config", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetStorageConfigAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/health/storage-config");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.StorageConfigResponse, global::SyviRa.Admin.Models.StorageConfigResponse>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserInfo>> GetMeAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/auth/me", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetMeAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/me");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserInfo>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserInfo>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserDto>>> GetAllUsersAsync()
            {
                var ____settings = this._settings;
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/auth/users", ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetAllUsersAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] {  });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserDto>>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> GetUserByIdAsync(string id)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/auth/users/{id}", ____settings.AllowUnmatchedRouteParameters, (16, 20) /* "id..}" */, ____formatUsesDefault ? id : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserByIdAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users/{id}");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>> GetUserMembershipsAsync(string id)
            {
                var ____settings = this._settings;
                var ____formatUsesDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____settings);
                var ____httpRequestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/auth/users/{id}/memberships", ____settings.AllowUnmatchedRouteParameters, (16, 20) /* "id..}" */, ____formatUsesDefault ? id : global::Refit.GeneratedRequestRunner.FormatUrlParameter(____settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(string))), ____settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(____httpRequestMessage, "Authorization", "Bearer", ____settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(____httpRequestMessage, ____settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserMembershipsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users/{id}/memberships");
                if (____settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(____httpRequestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object[] { id });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>>(Client, ____httpRequestMessage, ____settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
