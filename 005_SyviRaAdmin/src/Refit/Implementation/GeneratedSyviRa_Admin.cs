/*
 * Implements the admin API interface as a set of HTTP GET calls built on Refit's request runner.
 * Each method turns its arguments into a relative URL, builds one HttpRequestMessage, attaches a
 * header, options and tagging properties, and hands it to SendAsync, which deserializes the body
 * into the method's return type. Each method reads the settings field once, and that snapshot
 * decides URL parameter formatting, URL resolution, header validation and argument capture. The
 * order inside a method is fixed: path or query first, then the request object, then header,
 * options and properties, and only then the send. None of the methods takes a cancellation token,
 * so each passes CancellationToken.None.
 */
#pragma warning disable
using Refit;
namespace Refit.Implementation {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Linq;
    using global::System.Net.Http;
    using global::System.Net.Http.Headers;
    using global::System.Runtime.CompilerServices;
    using global::System.Text;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Threading.Tasks;
    using global::Refit;

    internal static partial class GeneratedSyviRa_Admin
    {
        private sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            /// <summary>
            /// Builds GET /api/projects with up to three query keys, added in the order groupId,
            /// pageNumber, pageSize. For example, groupId null, pageNumber 2 and pageSize 25 yields
            /// only the pageNumber and pageSize keys. A null groupId is skipped, while the two ints
            /// are always written, even when zero or negative, because nothing here checks their
            /// range.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedProjectsResult>> GetProjectsAsync(global::System.Nullable<global::System.Guid> groupId, int pageNumber, int pageSize)
            {
                // Captures the arguments boxed in declaration order before any formatting, so the
                // MethodArguments property later shows the raw values, including a null groupId,
                // rather than their URL text.
                var ______arguments = new object?[] { groupId, pageNumber, pageSize };
                // Reads the settings field once into a local, so every step of this request, from
                // URL formatting to sending, sees the same settings object even if the field is
                // reassigned meanwhile.
                var ______settings = _settings;
                // Computed once and reused for all three parameters. True selects the direct
                // formatted-key calls; false routes each value through FormatUrlParameter, so the
                // configured formatter and the parameter's attribute provider decide the text.
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // With preSerialized false, the keys and values are added one by one below, and
                // Build is called only after all of them have been added.
                var ______queryBuilder = new GeneratedQueryStringBuilder("/api/projects", preSerialized: false);
                // A null groupId adds no key at all rather than an empty value, so the filter is
                // simply absent from the URL.
                if (groupId != null)
                {
                    if (______usesDefaultUrlFormatting)
                    {
                        // Passes the unwrapped Guid, not the nullable wrapper, since the null case
                        // was excluded by the check above.
                        ______queryBuilder.AddFormattedPreEscapedKey("groupId", groupId.Value);
                    }
                    else
                    {
                        // The custom formatter receives the nullable value together with the
                        // declared type Nullable<Guid> and the attribute provider field kept for
                        // groupId.
                        ______queryBuilder.AddPreEscapedKey("groupId", GeneratedRequestRunner.FormatUrlParameter(______settings, groupId, ______groupIdAttributeProvider, typeof(global::System.Nullable<global::System.Guid>)));
                    }
                }
                // pageNumber is an int and cannot be null, so, unlike groupId, it has no presence
                // check and is always written.
                if (______usesDefaultUrlFormatting)
                {
                    ______queryBuilder.AddFormattedPreEscapedKey("pageNumber", pageNumber);
                }
                else
                {
                    // Uses the attribute provider field for pageNumber, so attributes declared on
                    // that parameter can take part in formatting it.
                    ______queryBuilder.AddPreEscapedKey("pageNumber", GeneratedRequestRunner.FormatUrlParameter(______settings, pageNumber, ______pageNumberAttributeProvider, typeof(int)));
                }
                // The flag is tested again for each parameter; pageSize follows the same rule as
                // pageNumber and is sent even when it is 0.
                if (______usesDefaultUrlFormatting)
                {
                    ______queryBuilder.AddFormattedPreEscapedKey("pageSize", pageSize);
                }
                else
                {
                    // pageSize has its own attribute provider field, separate from pageNumber's,
                    // although both have the declared type int.
                    ______queryBuilder.AddPreEscapedKey("pageSize", GeneratedRequestRunner.FormatUrlParameter(______settings, pageSize, ______pageSizeAttributeProvider, typeof(int)));
                }
                // Build yields the path plus query string, and BuildRelativeUri combines it with
                // Client according to the UrlResolution setting. The request object is created
                // only once the query is complete, because the URI is fixed at construction.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), ______settings.UrlResolution));
                // Every method sets the Authorization header to the literal value "Bearer".
                // ValidateHeaders, taken from the settings snapshot, is passed along to govern how
                // the header is added.
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                // Passes the interface type, so options configured for this API interface are
                // attached before the request is sent.
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // Method name and path template are stored as request properties, so code that
                // handles the HttpRequestMessage can tell which interface method and route
                // produced it.
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetProjectsAsync");
                // Stores the template exactly as declared, so it matches the path part of the URI
                // built above.
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects");
                // Argument capture is opt-in; when it is off, the array built at the start is
                // never attached and simply goes unused.
                if (______settings.CaptureMethodArguments)
                {
                    // Attaches the whole array as one property value, keeping the parameter order
                    // groupId, pageNumber, pageSize.
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The response body is deserialized as SyviRaApiResponse<PagedProjectsResult>.
                // The same type is used both as the result and as the body type.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedProjectsResult>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedProjectsResult>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Puts the Guid into the route rather than the query, giving GET /api/projects/{id}
            /// with {id} replaced. This method uses no query builder.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> GetProjectByIdAsync(global::System.Guid id)
            {
                // Boxes the single Guid so capture can record it, whichever formatting branch is
                // taken.
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // The pair (14, 18) marks the placeholder in the template: "/api/projects/" is 14
                // characters, so "{id}" starts at 14 and ends just before 18. The default branch
                // hands the raw Guid to BuildRequestPath; the other branch first formats it with
                // the empty attribute provider. AllowUnmatchedRouteParameters from settings is
                // passed through in both branches. These offsets are literals, so they must be
                // changed together with the template string.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}", ______settings.AllowUnmatchedRouteParameters, [((14, 18), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}", ______settings.AllowUnmatchedRouteParameters, (14, 18), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetProjectByIdAsync");
                // Records the template with its placeholder, not the expanded path, so requests
                // for different ids share one template value.
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The returned task completes with the deserialized wrapper around a single
                // project.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/publication-quota with an optional projectId query key. With
            /// projectId null, the request goes to the bare path with no query part.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PublicationQuota>> GetPublicationQuotaAsync(global::System.Nullable<global::System.Guid> projectId)
            {
                // Records projectId as given, so a null argument is captured as null even though
                // it adds nothing to the URL.
                var ______arguments = new object?[] { projectId };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______queryBuilder = new GeneratedQueryStringBuilder("/api/publication-quota", preSerialized: false);
                // Follows the same null rule as groupId in GetProjectsAsync: a missing projectId
                // drops the key entirely.
                if (projectId != null)
                {
                    if (______usesDefaultUrlFormatting)
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey("projectId", projectId.Value);
                    }
                    else
                    {
                        // Unlike the parameters of GetProjectsAsync, this one is formatted with
                        // the empty attribute provider, so no per-parameter attributes take part.
                        ______queryBuilder.AddPreEscapedKey("projectId", GeneratedRequestRunner.FormatUrlParameter(______settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Nullable<global::System.Guid>)));
                    }
                }
                // If projectId was null, Build produces the path alone; otherwise the path
                // followed by the single projectId key.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetPublicationQuotaAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/publication-quota");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a publication quota.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PublicationQuota>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PublicationQuota>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/groups with a single recent flag; the workspace list is served from
            /// the groups route.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceListItemDto>>> GetWorkspacesAsync(bool recent)
            {
                // The bool is boxed here for capture; its URL text is produced separately below.
                var ______arguments = new object?[] { recent };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______queryBuilder = new GeneratedQueryStringBuilder("/api/groups", preSerialized: false);
                // The recent key is always present. On the default branch the text comes from
                // bool.ToString, so true is sent as "True" and false as "False". The other branch
                // uses FormatUrlParameter with the recent attribute provider. Unlike the other
                // query parameters, this one goes through AddPreEscapedKey in both branches.
                ______queryBuilder.AddPreEscapedKey("recent", ______usesDefaultUrlFormatting ? recent.ToString() : GeneratedRequestRunner.FormatUrlParameter(______settings, recent, ______recentAttributeProvider, typeof(bool)));
                // The query holds exactly one key here, so the built URL is always /api/groups
                // followed by the recent value.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetWorkspacesAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a list of workspace items.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceListItemDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceListItemDto>>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/groups/{id} to fetch a single workspace by Guid.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>> GetWorkspaceByIdAsync(global::System.Guid id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // "/api/groups/" is 12 characters long, so the span for {id} is (12, 16). Both
                // branches use that same span and differ only in whether the Guid is formatted
                // first.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}", ______settings.AllowUnmatchedRouteParameters, [((12, 16), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}", ______settings.AllowUnmatchedRouteParameters, (12, 16), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetWorkspaceByIdAsync");
                // The template stays /api/groups/{id}, matching the one passed to BuildRequestPath
                // above.
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.WorkspaceDto>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/groups/{id}/project-access. The placeholder sits at the same offset
            /// as in GetWorkspaceByIdAsync, so the span is again (12, 16), and the /project-access
            /// suffix lies outside it.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>> GetWorkspaceProjectAccessAsync(global::System.Guid id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // Only the characters inside the span are covered by the placeholder offsets; the
                // trailing segment is part of the template text after them.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}/project-access", ______settings.AllowUnmatchedRouteParameters, [((12, 16), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}/project-access", ______settings.AllowUnmatchedRouteParameters, (12, 16), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetWorkspaceProjectAccessAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}/project-access");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a list of project-access entries.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.WorkspaceProjectAccessDto>>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Takes no parameters, so it computes no formatting flag, builds no path and passes
            /// "/api/usergroups" straight to BuildRelativeUri.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupListItemDto>>> GetUserGroupsAsync()
            {
                // Array.Empty gives a shared zero-length array, so capture still records an
                // argument list, just an empty one.
                var ______arguments = System.Array.Empty<object?>();
                var ______settings = _settings;
                // The literal path needs no placeholder substitution, which is why
                // BuildRequestPath is absent here.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, "/api/usergroups", ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserGroupsAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupListItemDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupListItemDto>>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/usergroups/{id}; "/api/usergroups/" is 16 characters long, so the
            /// placeholder span is (16, 20).
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>> GetUserGroupByIdAsync(global::System.Guid id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // Same two-branch route building as the other Guid routes, with the span (16, 20)
                // kept in step with this template.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}", ______settings.AllowUnmatchedRouteParameters, [((16, 20), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}", ______settings.AllowUnmatchedRouteParameters, (16, 20), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserGroupByIdAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserGroupDto>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/usergroups/{id}/members. The span stays (16, 20) because the suffix
            /// follows the placeholder and does not shift it.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>> GetUserGroupMembersAsync(global::System.Guid id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/members", ______settings.AllowUnmatchedRouteParameters, [((16, 20), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/members", ______settings.AllowUnmatchedRouteParameters, (16, 20), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserGroupMembersAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}/members");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a list of group members.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupMemberDto>>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/usergroups/{id}/projects, with the same (16, 20) span as the other
            /// user-group routes.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>> GetUserGroupProjectsAsync(global::System.Guid id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/projects", ______settings.AllowUnmatchedRouteParameters, [((16, 20), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]) : GeneratedRequestRunner.BuildRequestPath("/api/usergroups/{id}/projects", ______settings.AllowUnmatchedRouteParameters, (16, 20), id, null), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetUserGroupProjectsAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}/projects");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a list of group projects.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.UserGroupProjectDto>>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/lookuptables/{id}/sql/live with an int id rather than a Guid.
            /// "/api/lookuptables/" is 18 characters long, so the span is (18, 22).
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> GetLiveTableAsync(int id)
            {
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // For this int id, the default branch calls BuildRequestPath with only the span
                // and the value, without the extra null argument the Guid routes pass. The other
                // branch formats the value with the declared type int, so with id 42 that text
                // replaces the four characters of {id}.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/live", ______settings.AllowUnmatchedRouteParameters, [((18, 22), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]) : GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/live", ______settings.AllowUnmatchedRouteParameters, (18, 22), id), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetLiveTableAsync");
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}/sql/live");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The body is read as the wrapper around a single lookup table.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends GET /api/lookuptables/{id}/sql/source. Unlike every other method here, the
            /// body is read as a bare SqlTableSourceInfo rather than inside a SyviRaApiResponse
            /// wrapper.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Views.SqlTableSourceInfo> GetTableSqlSourceAsync(int id)
            {
                // Captures the int id boxed, as in GetLiveTableAsync.
                var ______arguments = new object?[] { id };
                var ______settings = _settings;
                var ______usesDefaultUrlFormatting = GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______settings);
                // Uses the span (18, 22), the same as GetLiveTableAsync, because both templates
                // share the /api/lookuptables/ prefix and differ only after the placeholder.
                var ______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, GeneratedRequestRunner.BuildRelativeUri(Client, !______usesDefaultUrlFormatting ? GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/source", ______settings.AllowUnmatchedRouteParameters, [((18, 22), GeneratedRequestRunner.FormatUrlParameter(______settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int)))]) : GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/source", ______settings.AllowUnmatchedRouteParameters, (18, 22), id), ______settings.UrlResolution));
                GeneratedRequestRunner.SetHeader(______request, "Authorization", "Bearer", ______settings.ValidateHeaders);
                GeneratedRequestRunner.AddConfiguredRequestOptions(______request, ______settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetTableSqlSourceAsync");
                // The recorded template ends in /sql/source, which is what separates this
                // request's tags from those of GetLiveTableAsync.
                GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}/sql/source");
                if (______settings.CaptureMethodArguments)
                {
                    GeneratedRequestRunner.AddRequestProperty(______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The task completes directly with the deserialized source info object; there is
                // no wrapper layer to unwrap.
                return GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Views.SqlTableSourceInfo, global::SyviRa.Admin.Views.SqlTableSourceInfo>(Client, ______request, ______settings, false, true, false, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
#pragma warning restore
