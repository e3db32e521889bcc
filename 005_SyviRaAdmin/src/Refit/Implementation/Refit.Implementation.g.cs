using global::System;
using global::System.Collections.Generic;
using global::System.Text.Json;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Net.Http;
using global::System.Runtime.CompilerServices;
using global::System.Threading.Tasks;
using global::Refit;

#nullable enable
#pragma warning disable

namespace Refit.Implementation
{
    
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::SyviRa.AdminRefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    static class Generated
    {
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.Generated))]
        public static void Initialize() {}

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::SyviRa.AdminRefitInternalGenerated.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            
            public global::System.Net.Http.HttpClient Client { get; }
            readonly global::Refit.IRequestBuilder requestBuilder;
            public SyviRaAdminServicesISyviRaApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            
            static readonly global::System.Type[] ______typeParameters =
            {
                typeof(global::SyviRa.Admin.Models.LoginRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.ApiHealthResponse> GetHealthAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetHealthAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.ApiHealthResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.StorageConfigResponse> GetStorageConfigAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetStorageConfigAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.StorageConfigResponse>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LoginResponse>> LoginAsync(global::SyviRa.Admin.Models.LoginRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "LoginAsync",
                    ______typeParameters                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LoginResponse>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserInfo>> GetMeAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetMeAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserInfo>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserDto>>> GetAllUsersAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetAllUsersAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters0 =
            {
                typeof(global::System.String)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> GetUserByIdAsync(global::System.String @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserByIdAsync",
                    ______typeParameters0                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters1 =
            {
                typeof(global::SyviRa.Admin.Models.RegisterRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> RegisterUserAsync(global::SyviRa.Admin.Models.RegisterRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "RegisterUserAsync",
                    ______typeParameters1                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters2 =
            {
                typeof(global::System.String),
                typeof(global::SyviRa.Admin.Models.UpdateUserRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> UpdateUserAsync(global::System.String @id, global::SyviRa.Admin.Models.UpdateUserRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateUserAsync",
                    ______typeParameters2                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters3 =
            {
                typeof(global::System.String)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteUserAsync(global::System.String @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteUserAsync",
                    ______typeParameters3                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters4 =
            {
                typeof(global::System.String)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>> GetUserMembershipsAsync(global::System.String @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserMembershipsAsync",
                    ______typeParameters4                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters5 =
            {
                typeof(global::System.String),
                typeof(global::SyviRa.Admin.Models.SetUserMembershipsRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>> SetUserMembershipsAsync(global::System.String @id, global::SyviRa.Admin.Models.SetUserMembershipsRequest? @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "SetUserMembershipsAsync",
                    ______typeParameters5                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMembershipDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters6 =
            {
                typeof(global::System.Guid?),
                typeof(global::System.Int32),
                typeof(global::System.Int32)
            };

            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedProjectsResult>> GetProjectsAsync(global::System.Guid? groupId, global::System.Int32 pageNumber, global::System.Int32 pageSize)
            {
                var ______arguments = new object[] { @groupId, @pageNumber, @pageSize };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetProjectsAsync",
                    ______typeParameters6                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedProjectsResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters7 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> GetProjectByIdAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetProjectByIdAsync",
                    ______typeParameters7                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters8 =
            {
                typeof(global::SyviRa.Admin.Models.CreateProjectRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> CreateProjectAsync(global::SyviRa.Admin.Models.CreateProjectRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "CreateProjectAsync",
                    ______typeParameters8                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters9 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateProjectRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> UpdateProjectAsync(global::System.Guid @id, global::SyviRa.Admin.Models.UpdateProjectRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateProjectAsync",
                    ______typeParameters9                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters10 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> PublishProjectAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "PublishProjectAsync",
                    ______typeParameters10                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters11 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> UnpublishProjectAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UnpublishProjectAsync",
                    ______typeParameters11                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters12 =
            {
                typeof(global::System.Guid),
                typeof(global::Refit.StreamPart)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>> UploadProjectIconAsync(global::System.Guid @id, global::Refit.StreamPart @file)
            {
                var ______arguments = new object[] { @id, @file };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UploadProjectIconAsync",
                    ______typeParameters12                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters13 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Boolean)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteProjectAsync(global::System.Guid @id, global::System.Boolean @force)
            {
                var ______arguments = new object[] { @id, @force };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteProjectAsync",
                    ______typeParameters13                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }

            static readonly global::System.Type[] ______typeParameters14 =
            {
                typeof(global::System.Boolean)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceListItemDto>>> GetWorkspacesAsync(global::System.Boolean @recent)
            {
                var ______arguments = new object[] { @recent };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetWorkspacesAsync",
                    ______typeParameters14                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceListItemDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters15 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>> GetWorkspaceByIdAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetWorkspaceByIdAsync",
                    ______typeParameters15                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters16 =
            {
                typeof(global::SyviRa.Admin.Models.CreateWorkspaceRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>> CreateWorkspaceAsync(global::SyviRa.Admin.Models.CreateWorkspaceRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "CreateWorkspaceAsync",
                    ______typeParameters16                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters17 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateWorkspaceRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>> UpdateWorkspaceAsync(global::System.Guid @id, global::SyviRa.Admin.Models.UpdateWorkspaceRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateWorkspaceAsync",
                    ______typeParameters17                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters18 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Boolean)
            };
            
            
            public async global::System.Threading.Tasks.Task DeleteWorkspaceAsync(global::System.Guid @id, global::System.Boolean @force)
            {
                var ______arguments = new object[] { @id, @force };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteWorkspaceAsync",
                    ______typeParameters18                    ,
                    null                    );
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters19 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>> GetWorkspaceProjectAccessAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetWorkspaceProjectAccessAsync",
                    ______typeParameters19                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters20 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.SetWorkspaceProjectAccessRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>> SetWorkspaceProjectAccessAsync(global::System.Guid @id, global::SyviRa.Admin.Models.SetWorkspaceProjectAccessRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "SetWorkspaceProjectAccessAsync",
                    ______typeParameters20                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupListItemDto>>> GetUserGroupsAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserGroupsAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupListItemDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters21 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>> GetUserGroupByIdAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserGroupByIdAsync",
                    ______typeParameters21                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters22 =
            {
                typeof(global::SyviRa.Admin.Models.CreateUserGroupRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>> CreateUserGroupAsync(global::SyviRa.Admin.Models.CreateUserGroupRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "CreateUserGroupAsync",
                    ______typeParameters22                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters23 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateUserGroupRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>> UpdateUserGroupAsync(global::System.Guid @id, global::SyviRa.Admin.Models.UpdateUserGroupRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateUserGroupAsync",
                    ______typeParameters23                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters24 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task DeleteUserGroupAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteUserGroupAsync",
                    ______typeParameters24                    ,
                    null                    );
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters25 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>> GetUserGroupMembersAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserGroupMembersAsync",
                    ______typeParameters25                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters26 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.SetUserGroupMembersRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>> SetUserGroupMembersAsync(global::System.Guid @id, global::SyviRa.Admin.Models.SetUserGroupMembersRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "SetUserGroupMembersAsync",
                    ______typeParameters26                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters27 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>> GetUserGroupProjectsAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetUserGroupProjectsAsync",
                    ______typeParameters27                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters28 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.SetUserGroupProjectsRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>> SetUserGroupProjectsAsync(global::System.Guid @id, global::SyviRa.Admin.Models.SetUserGroupProjectsRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "SetUserGroupProjectsAsync",
                    ______typeParameters28                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.LookupTableDto>>> GetAllLookupTablesAsync()
            {
                var ______arguments = new object[] {  };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetAllLookupTablesAsync",
                    global::System.Array.Empty<global::System.Type>()                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.LookupTableDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters29 =
            {
                typeof(global::System.Int32)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> GetLookupTableByIdAsync(global::System.Int32 @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetLookupTableByIdAsync",
                    ______typeParameters29                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters30 =
            {
                typeof(global::SyviRa.Admin.Models.CreateLookupTableRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> CreateLookupTableAsync(global::SyviRa.Admin.Models.CreateLookupTableRequest @request)
            {
                var ______arguments = new object[] { @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "CreateLookupTableAsync",
                    ______typeParameters30                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters31 =
            {
                typeof(global::System.Int32),
                typeof(global::SyviRa.Admin.Models.UpdateLookupTableRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> UpdateLookupTableAsync(global::System.Int32 @id, global::SyviRa.Admin.Models.UpdateLookupTableRequest @request)
            {
                var ______arguments = new object[] { @id, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateLookupTableAsync",
                    ______typeParameters31                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters32 =
            {
                typeof(global::System.Int32)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteLookupTableAsync(global::System.Int32 @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteLookupTableAsync",
                    ______typeParameters32                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters33 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedModelDto>>> GetCapturedModelsAsync(global::System.Guid @projectId)
            {
                var ______arguments = new object[] { @projectId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetCapturedModelsAsync",
                    ______typeParameters33                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedModelDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters34 =
            {
                typeof(global::System.Guid),
                typeof(global::System.String)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>> GetMasterModelAsync(global::System.Guid @projectId, global::System.String? @documentType)
            {
                var ______arguments = new object[] { @projectId, @documentType };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetMasterModelAsync",
                    ______typeParameters34                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters35 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.CreateCapturedModelDto)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>> RegisterMasterModelAsync(global::System.Guid @projectId, global::SyviRa.Admin.Models.CreateCapturedModelDto @dto)
            {
                var ______arguments = new object[] { @projectId, @dto };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "RegisterMasterModelAsync",
                    ______typeParameters35                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters36 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid?)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedDimensionDto>>> GetCapturedDimensionsAsync(global::System.Guid @projectId, global::System.Guid? @modelId)
            {
                var ______arguments = new object[] { @projectId, @modelId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetCapturedDimensionsAsync",
                    ______typeParameters36                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedDimensionDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters37 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid?)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedFeatureDto>>> GetCapturedFeaturesAsync(global::System.Guid @projectId, global::System.Guid? @modelId)
            {
                var ______arguments = new object[] { @projectId, @modelId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetCapturedFeaturesAsync",
                    ______typeParameters37                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedFeatureDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters38 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateDimensionDefaultRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedDimensionDto>> UpdateDimensionDefaultAsync(global::System.Guid @projectId, global::System.Guid dimensionId, global::SyviRa.Admin.Models.UpdateDimensionDefaultRequest @request)
            {
                var ______arguments = new object[] { @projectId, dimensionId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateDimensionDefaultAsync",
                    ______typeParameters38                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedDimensionDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters39 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task DeleteCapturedDimensionAsync(global::System.Guid @projectId, global::System.Guid dimensionId)
            {
                var ______arguments = new object[] { @projectId, dimensionId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteCapturedDimensionAsync",
                    ______typeParameters39                    ,
                    null                    );
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters40 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateFeatureDefaultRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedFeatureDto>> UpdateFeatureDefaultAsync(global::System.Guid @projectId, global::System.Guid featureId, global::SyviRa.Admin.Models.UpdateFeatureDefaultRequest @request)
            {
                var ______arguments = new object[] { @projectId, featureId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateFeatureDefaultAsync",
                    ______typeParameters40                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedFeatureDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters41 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid?)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>> GetCapturedCustomPropertiesAsync(global::System.Guid @projectId, global::System.Guid? @modelId)
            {
                var ______arguments = new object[] { @projectId, @modelId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetCapturedCustomPropertiesAsync",
                    ______typeParameters41                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters42 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateCustomPropertyDefaultRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>> UpdateCustomPropertyDefaultAsync(global::System.Guid @projectId, global::System.Guid propertyId, global::SyviRa.Admin.Models.UpdateCustomPropertyDefaultRequest @request)
            {
                var ______arguments = new object[] { @projectId, propertyId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateCustomPropertyDefaultAsync",
                    ______typeParameters42                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters43 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.VariableDto>>> GetVariablesAsync(global::System.Guid @projectId)
            {
                var ______arguments = new object[] { @projectId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetVariablesAsync",
                    ______typeParameters43                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.VariableDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters44 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.CreateVariableRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>> CreateVariableAsync(global::System.Guid @projectId, global::SyviRa.Admin.Models.CreateVariableRequest @request)
            {
                var ______arguments = new object[] { @projectId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "CreateVariableAsync",
                    ______typeParameters44                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters45 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpdateVariableRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>> UpdateVariableAsync(global::System.Guid @projectId, global::System.Guid variableId, global::SyviRa.Admin.Models.UpdateVariableRequest @request)
            {
                var ______arguments = new object[] { @projectId, variableId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpdateVariableAsync",
                    ______typeParameters45                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters46 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task DeleteVariableAsync(global::System.Guid @projectId, global::System.Guid variableId)
            {
                var ______arguments = new object[] { @projectId, variableId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteVariableAsync",
                    ______typeParameters46                    ,
                    null                    );
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters47 =
            {
                typeof(global::System.Int32),
                typeof(global::System.Int32),
                typeof(global::System.Guid?),
                typeof(global::System.Int32?)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedModelInstancesResult>> GetModelInstancesAsync(global::System.Int32 pageNumber, global::System.Int32 pageSize, global::System.Guid? @projectId, global::System.Int32? @status)
            {
                var ______arguments = new object[] { @pageNumber, @pageSize, @projectId, @status };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetModelInstancesAsync",
                    ______typeParameters47                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedModelInstancesResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters48 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task DeleteModelInstanceAsync(global::System.Guid @id)
            {
                var ______arguments = new object[] { @id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "DeleteModelInstanceAsync",
                    ______typeParameters48                    ,
                    null                    );
                await ((global::System.Threading.Tasks.Task)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters49 =
            {
                typeof(global::System.Guid)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DimensionRuleDto>>> GetDimensionRulesAsync(global::System.Guid @projectId)
            {
                var ______arguments = new object[] { @projectId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetDimensionRulesAsync",
                    ______typeParameters49                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DimensionRuleDto>>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters50 =
            {
                typeof(global::System.Guid),
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.UpsertDimensionRuleRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DimensionRuleDto>> UpsertDimensionRuleAsync(global::System.Guid @projectId, global::System.Guid dimensionId, global::SyviRa.Admin.Models.UpsertDimensionRuleRequest @request)
            {
                var ______arguments = new object[] { @projectId, dimensionId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "UpsertDimensionRuleAsync",
                    ______typeParameters50                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DimensionRuleDto>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
            static readonly global::System.Type[] ______typeParameters51 =
            {
                typeof(global::System.Guid),
                typeof(global::SyviRa.Admin.Models.TestRulesRequest)
            };
            
            
            public async global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.TestRulesResult>> TestDimensionRulesAsync(global::System.Guid @projectId, global::SyviRa.Admin.Models.TestRulesRequest @request)
            {
                var ______arguments = new object[] { @projectId, @request };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "TestDimensionRulesAsync",
                    ______typeParameters51                    ,
                    null                    );
                return await ((global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.TestRulesResult>>)______func(Client, ______arguments)).ConfigureAwait(false);
            }
            
        }
    }
}
#pragma warning restore
#nullable restore
