#nullable disable annotations

namespace Refit.Implementation {
    using global::System;
    using global::System.ComponentModel;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Diagnostics;
    using global::System.Net.Http;
    using global::System.Threading.Tasks;
    using global::Refit;
    using global::RefitInternalGenerated.SyviRa_Admin;

#pragma warning disable
#pragma warning disable
    internal static partial class GeneratedSyviRa_Admin
    {
        private sealed partial class SyviRaAdminServicesISyviRaApi
            : global::SyviRa.Admin.Services.ISyviRaApi
        {
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.RegistrationMessage> SaveCustomerRegistrationAsync(global::SyviRa.Admin.Models.CustomerRegistrationSettings settings)
            {
                var ____refitSettings = _settings;
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/admin/customer-registration", ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.CustomerRegistrationSettings>(____refitSettings, settings, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"SaveCustomerRegistrationAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/admin/customer-registration");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { settings });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.RegistrationMessage, global::SyviRa.Admin.Models.RegistrationMessage>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> UpdateUserAsync(string id, global::SyviRa.Admin.Models.UpdateUserRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                    "/api/auth/users/{id}",
                    ____refitSettings.AllowUnmatchedRouteParameters,
                    new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(16, 20), __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(string)) : id) })), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateUserRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"UpdateUserAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users/{id}");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>> SetUserMembershipsAsync(string id, global::SyviRa.Admin.Models.SetUserMembershipsRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                    "/api/auth/users/{id}/memberships",
                    ____refitSettings.AllowUnmatchedRouteParameters,
                    new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(16, 20), __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(string)) : id) })), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.SetUserMembershipsRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"SetUserMembershipsAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users/{id}/memberships");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> UpdateProjectAsync(global::System.Guid id, global::SyviRa.Admin.Models.UpdateProjectRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/projects/{id}",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(14, 18), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(14, 18), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateProjectRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"UpdateProjectAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>> UpdateWorkspaceAsync(global::System.Guid id, global::SyviRa.Admin.Models.UpdateWorkspaceRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/groups/{id}",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(12, 16), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(12, 16), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateWorkspaceRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"UpdateWorkspaceAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>> SetWorkspaceProjectAccessAsync(global::System.Guid id, global::SyviRa.Admin.Models.SetWorkspaceProjectAccessRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/groups/{id}/project-access",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(12, 16), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}/project-access", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(12, 16), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.SetWorkspaceProjectAccessRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"SetWorkspaceProjectAccessAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}/project-access");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>> UpdateUserGroupAsync(global::System.Guid id, global::SyviRa.Admin.Models.UpdateUserGroupRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/usergroups/{id}",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(16, 20), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(16, 20), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateUserGroupRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"UpdateUserGroupAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>> SetUserGroupMembersAsync(global::System.Guid id, global::SyviRa.Admin.Models.SetUserGroupMembersRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/usergroups/{id}/members",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(16, 20), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/members", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(16, 20), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.SetUserGroupMembersRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"SetUserGroupMembersAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}/members");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>> SetUserGroupProjectsAsync(global::System.Guid id, global::SyviRa.Admin.Models.SetUserGroupProjectsRequest request)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/usergroups/{id}/projects",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(16, 20), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/projects", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(16, 20), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.SetUserGroupProjectsRequest>(____refitSettings, request, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"SetUserGroupProjectsAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}/projects");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, request });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
    
            
            
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Views.SqlTableSourceInfo> LinkTableSqlSourceAsync(int id, global::SyviRa.Admin.Views.SqlImportConnection connection)
            {
                var ____refitSettings = _settings;
                var __urlFormatAsUri = !global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(____refitSettings);
                var ____request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, __urlFormatAsUri ? global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(
                        "/api/lookuptables/{id}/sql/source",
                        ____refitSettings.AllowUnmatchedRouteParameters,
                        new global::System.ReadOnlySpan<global::System.ValueTuple<global::System.ValueTuple<int, int>, string>>(new global::System.ValueTuple<global::System.ValueTuple<int, int>, string>[] { (new global::System.ValueTuple<int, int>(18, 22), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(____refitSettings, id, GeneratedParameterAttributeProvider.Empty, typeof(int))) })) : global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/source", ____refitSettings.AllowUnmatchedRouteParameters, new global::System.ValueTuple<int, int>(18, 22), id), ____refitSettings.UrlResolution));

                ____request.Content = global::Refit.Implementation.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Views.SqlImportConnection>(____refitSettings, connection, global::Refit.BodySerializationMethod.Default, !____refitSettings.Buffered);
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(____request, "Authorization", "Bearer", ____refitSettings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(____request, ____refitSettings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.MethodName, @"LinkTableSqlSourceAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(____request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}/sql/source");
                if (____refitSettings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<global::System.Object?[]>(____request, global::Refit.HttpRequestMessageOptions.MethodArguments, new global::System.Object?[] { id, connection });
                }
                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Views.SqlTableSourceInfo, global::SyviRa.Admin.Views.SqlTableSourceInfo>(Client, ____request, ____refitSettings, false, true, ____refitSettings.Buffered, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
#pragma warning restore
#pragma warning restore
