#pragma warning disable
namespace Refit.Implementation
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    
    internal static partial class GeneratedSyviRa_Admin
    {
        private sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            /// <summary>
            /// Each static provider reports a single QueryAttribute for one parameter, so parameter
            /// metadata is built once per type rather than on every call. All providers in this
            /// group are built identically; the numeric suffixes only keep field names distinct
            /// when a parameter name repeats.
            /// </summary>
            private static readonly global::System.Reflection.ICustomAttributeProvider ______nameAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______forceAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______forceAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______nameAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______groupIdAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageNumberAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageSizeAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______recentAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______documentTypeAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______modelIdAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______modelIdAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______modelIdAttributeProvider1 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageNumberAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageSizeAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______projectIdAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______statusAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageNumberAttributeProvider1 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______pageSizeAttributeProvider1 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______statusAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______projectIdAttributeProvider0 = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            private static readonly global::System.Reflection.ICustomAttributeProvider ______includeInactiveAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);
            /// <summary>
            /// Three identical method objects, each built from the string "PATCH" rather than taken
            /// from a static HttpMethod property. Being static readonly, each is created once and
            /// shared by every instance.
            /// </summary>
            private static readonly global::System.Net.Http.HttpMethod ______httpMethod = new global::System.Net.Http.HttpMethod("PATCH");
            private static readonly global::System.Net.Http.HttpMethod ______httpMethod0 = new global::System.Net.Http.HttpMethod("PATCH");
            private static readonly global::System.Net.Http.HttpMethod ______httpMethod1 = new global::System.Net.Http.HttpMethod("PATCH");
            /// <summary>
            /// Declared after the PATCH fields but built exactly like the query providers above.
            /// </summary>
            private static readonly global::System.Reflection.ICustomAttributeProvider ______timeoutMinutesAttributeProvider = new global::Refit.GeneratedSingleTypeParameterAttributeProvider(typeof(global::Refit.QueryAttribute), [new global::Refit.QueryAttribute()]);

            /// <summary>
            /// Sends a PUT of the request body to /api/lookuptables/{id}/sql/data and resolves to a
            /// SyviRaApiResponse wrapping a LookupTableDto. The same sequence of build, header,
            /// options and send repeats in every method below; only the verb, path, body and result
            /// type change.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> SaveTableSqlDataAsync(global::System.Int32 id, global::SyviRa.Admin.Views.SqlTableEditRequest request)
            {
                // Copying _settings into a local pins one settings object for the whole request.
                // Every flag read below (AllowUnmatchedRouteParameters, Buffered, ValidateHeaders,
                // CaptureMethodArguments) therefore comes from the same instance.
                var ___settings = _settings;
                // The span (18, 22) marks "{id}" in the template: "/api/lookuptables/" is 18
                // characters, so the brace opens at index 18, closes at 21, and 22 is the
                // exclusive end. With default formatting the typed Int32 overload writes id into
                // that span, so id 7 gives "/api/lookuptables/7/sql/data". Otherwise
                // FormatUrlParameter formats it through the settings with an empty attribute
                // provider and typeof(int). Each span is an absolute index into the template, so
                // editing the template string means recomputing it.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Int32>("/api/lookuptables/{id}/sql/data", ___settings.AllowUnmatchedRouteParameters, (18, 22), id) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}/sql/data", ___settings.AllowUnmatchedRouteParameters, [((18, 22), global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Int32)))]), ___settings.UrlResolution))
                {
                    // The body is serialized with the default method. The streaming flag is the
                    // inverse of Buffered, so a buffered setup serializes the whole body up front
                    // and an unbuffered one may stream it.
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                // The header value holds only the scheme "Bearer" and no token; this method adds
                // no credential itself. ValidateHeaders decides whether the value is checked when
                // it is set.
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                // Options configured in the settings are attached here, keyed by the ISyviRaApi
                // interface type, before the per-method properties below.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // The method name and the unformatted path template travel on the request as
                // options. Handlers in the HttpClient pipeline can then tell which interface
                // method and route produced a message without parsing the final URL.
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "SaveTableSqlDataAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}/sql/data");
                // Arguments are boxed into an object array only when CaptureMethodArguments is on,
                // so no array is allocated otherwise. The array keeps parameter order: id, then
                // request.
                if (___settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                // The response is buffered and deserialized into SyviRaApiResponse, and a
                // non-success status surfaces as a Refit exception rather than a returned value.
                // Refit throws here, while the package export has to be checked by hand.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends a PUT of an UpdateLookupTableRequest to /api/lookuptables/{id}, the table
            /// resource itself rather than its sql/data child, and resolves to a LookupTableDto
            /// wrapped in SyviRaApiResponse.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> UpdateLookupTableAsync(global::System.Int32 id, global::SyviRa.Admin.Models.UpdateLookupTableRequest request)
            {
                var ___settings = _settings;
                // The "{id}" span is again (18, 22) because the prefix "/api/lookuptables/" is the
                // same 18 characters; this template only drops the trailing segments.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Int32>("/api/lookuptables/{id}", ___settings.AllowUnmatchedRouteParameters, (18, 22), id) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}", ___settings.AllowUnmatchedRouteParameters, [((18, 22), global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Int32)))]), ___settings.UrlResolution))
                {
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateLookupTableAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}");
                if (___settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                // The send passes CancellationToken.None, so a caller cannot cancel this request
                // through the method; the request ends only when the HttpClient call itself
                // completes or fails.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends a PUT of an UpdateVariableRequest addressed by two Guid route values and
            /// resolves to a VariableDto in a SyviRaApiResponse.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>> UpdateVariableAsync(global::System.Guid projectId, global::System.Guid variableId, global::SyviRa.Admin.Models.UpdateVariableRequest request)
            {
                var ___settings = _settings;
                // With two placeholders the code always uses the list overload and picks a
                // formatter per value: FormatInvariant(value, null) under default formatting,
                // otherwise FormatUrlParameter with typeof(Guid). The spans follow from the
                // template. "/api/projects/" is 14 characters, and "{projectId}" is 11, covering
                // 14 to 25. "/variables/" adds 11 to reach 36, and "{variableId}" is 12, covering
                // 36 to 48.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/variables/{variableId}", ___settings.AllowUnmatchedRouteParameters, [((14, 25), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.FormatInvariant(projectId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ((36, 48), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.FormatInvariant(variableId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, variableId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]), ___settings.UrlResolution))
                {
                    // The body goes to CreateBodyContent as given; this method does no null or
                    // content check on request before serializing it.
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateVariableAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/variables/{variableId}");
                if (___settings.CaptureMethodArguments)
                {
                    // Captured arguments keep parameter order: projectId, variableId, then the
                    // body.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { projectId, variableId, request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.VariableDto>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends a PUT of an UpdateDocumentTemplateRequest to /api/documents/templates/{id},
            /// keyed by a Guid, and resolves to a DocumentTemplateDto in a SyviRaApiResponse.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>> UpdateDocumentTemplateAsync(global::System.Guid id, global::SyviRa.Admin.Models.UpdateDocumentTemplateRequest request)
            {
                var ___settings = _settings;
                // "/api/documents/templates/" is 25 characters (5 + 9 + 1 + 9 + 1), so "{id}"
                // spans 25 to 29. Unlike the Int32 paths above, the typed Guid overload here takes
                // an extra null argument after the value.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/documents/templates/{id}", ___settings.AllowUnmatchedRouteParameters, (25, 29), id, null) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/documents/templates/{id}", ___settings.AllowUnmatchedRouteParameters, [((25, 29), global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]), ___settings.UrlResolution))
                {
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateDocumentTemplateAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/documents/templates/{id}");
                if (___settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends a PUT of a SetProjectDocumentTemplatesRequest to
            /// /api/projects/{id}/document-templates and resolves to a
            /// ProjectDocumentTemplatesResponse in a SyviRaApiResponse.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>> SetProjectDocumentTemplatesAsync(global::System.Guid id, global::SyviRa.Admin.Models.SetProjectDocumentTemplatesRequest request)
            {
                var ___settings = _settings;
                // The placeholder sits right after "/api/projects/" (14 characters), giving span
                // (14, 18). The "/document-templates" suffix follows the span and is copied
                // unchanged.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{id}/document-templates", ___settings.AllowUnmatchedRouteParameters, (14, 18), id, null) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/document-templates", ___settings.AllowUnmatchedRouteParameters, [((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]), ___settings.UrlResolution))
                {
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "SetProjectDocumentTemplatesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}/document-templates");
                if (___settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <summary>
            /// Sends a PUT of an UpsertDimensionRuleRequest addressed by project and dimension
            /// Guids and resolves to a DimensionRuleDto in a SyviRaApiResponse.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DimensionRuleDto>> UpsertDimensionRuleAsync(global::System.Guid projectId, global::System.Guid dimensionId, global::SyviRa.Admin.Models.UpsertDimensionRuleRequest request)
            {
                var ___settings = _settings;
                // "{projectId}" spans 14 to 25, as in UpdateVariableAsync. Then
                // "/dimension-rules/" adds 17 characters to reach 42, and "{dimensionId}" (13
                // characters) covers 42 to 55. Changing the first segment shifts the second span
                // too, so both pairs must be recomputed together.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Put, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/dimension-rules/{dimensionId}", ___settings.AllowUnmatchedRouteParameters, [((14, 25), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.FormatInvariant(projectId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ((42, 55), global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.FormatInvariant(dimensionId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, dimensionId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]), ___settings.UrlResolution))
                {
                    Content = global::Refit.GeneratedRequestRunner.CreateBodyContent(___settings, request, global::Refit.BodySerializationMethod.Default, !___settings.Buffered),
                };
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "UpsertDimensionRuleAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/dimension-rules/{dimensionId}");
                if (___settings.CaptureMethodArguments)
                {
                    // Captured arguments keep parameter order: projectId, dimensionId, then the
                    // body.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { projectId, dimensionId, request });
                }
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DimensionRuleDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DimensionRuleDto>>(this.Client, ___requestMessage, ___settings, false, true, ___settings.Buffered, global::System.Threading.CancellationToken.None);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCode("InterfaceStubGeneratorV3", "15.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.SyviRa_Admin.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private sealed partial class SyviRaAdminServicesIProjectPackagesApi : global::SyviRa.Admin.Services.IProjectPackagesApi
        {
            /// <summary>
            /// Stored only by the first constructor; the second leaves it null.
            /// ExportWorkspacePackageAsync reads _settings and Client but not this field.
            /// </summary>
            private readonly global::Refit.IRequestBuilder _requestBuilder;
            /// <summary>
            /// Fixed at construction and copied into a local at the start of every call.
            /// </summary>
            private readonly global::Refit.RefitSettings _settings;
            /// <summary>
            /// Every request in this class is sent through this client. BuildRelativeUri also
            /// receives it, so the relative path is resolved against this client together with the
            /// settings' UrlResolution.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Takes the settings from requestBuilder.Settings, so the builder and this client
            /// share one settings object.
            /// </summary>
            public SyviRaAdminServicesIProjectPackagesApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                _requestBuilder = requestBuilder;
                _settings = requestBuilder.Settings;
            }

            /// <summary>
            /// Leaves _requestBuilder null; the call in this class needs only the client and the
            /// settings.
            /// </summary>
            public SyviRaAdminServicesIProjectPackagesApi(global::System.Net.Http.HttpClient client, global::Refit.RefitSettings settings)
            {
                Client = client;
                _settings = settings;
            }

            /// <summary>
            /// Sends a GET to /api/groups/{id}/package and returns the raw HttpResponseMessage
            /// rather than a deserialized model. No body is sent, so the request has no Content.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> ExportWorkspacePackageAsync(global::System.Guid id)
            {
                var ___settings = _settings;
                // "/api/groups/" is 12 characters, so "{id}" spans (12, 16) and the "/package"
                // suffix follows it. The same default-or-custom formatting choice as the other
                // single-placeholder methods applies to the Guid.
                var ___requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(this.Client, global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(___settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/groups/{id}/package", ___settings.AllowUnmatchedRouteParameters, (12, 16), id, null) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}/package", ___settings.AllowUnmatchedRouteParameters, [((12, 16), global::Refit.GeneratedRequestRunner.FormatUrlParameter(___settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))]), ___settings.UrlResolution));
                // Same scheme-only Bearer header as the ISyviRaApi methods. The options added next
                // are keyed by IProjectPackagesApi instead.
                global::Refit.GeneratedRequestRunner.SetHeader(___requestMessage, "Authorization", "Bearer", ___settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(___requestMessage, ___settings, typeof(global::SyviRa.Admin.Services.IProjectPackagesApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "ExportWorkspacePackageAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}/package");
                if (___settings.CaptureMethodArguments)
                {
                    // Only id is captured, since this call has no body argument.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty(___requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                // All three flags are fixed false here instead of following settings.Buffered, so
                // the Buffered setting has no effect on this call. With HttpResponseMessage as the
                // result, the caller receives the message itself and owns its disposal, including
                // the content stream.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Net.Http.HttpResponseMessage, global::System.Net.Http.HttpResponseMessage>(this.Client, ___requestMessage, ___settings, false, false, false, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
#pragma warning restore
