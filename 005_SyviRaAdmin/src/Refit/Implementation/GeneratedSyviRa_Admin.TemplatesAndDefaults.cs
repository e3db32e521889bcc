/*
 * Implements the admin API client by turning each interface method into an HttpRequestMessage and
 * passing it to Refit's request runner. Every method runs the same steps in order. It reads the
 * settings once and builds a relative URI from a path template plus route or query values. It
 * attaches a body if there is one, sets the Authorization header, and adds the configured options,
 * method name and path template as request properties. It can record the raw arguments, and then
 * it sends. The five reads go out as GET with no body, the three default updates send a serialized
 * body with an HTTP method held in a field, and the two project calls POST a serialized or
 * multipart body. All calls share Client and _settings, and none accepts a cancellation token.
 */
#nullable enable

#pragma warning disable

namespace Refit.Implementation {
    using System;
    using System.Net;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Threading.Tasks;

    /// <inheritdoc />
    internal static partial class GeneratedSyviRa_Admin
    {
        /// <inheritdoc />
        private sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.JobSummary>> GetJobsSummaryAsync()
            {
                // The arguments array is built even when it is never attached. With no parameters
                // it is empty, so a captured copy is a zero-length array rather than null.
                var ______arguments = new object[] {};
                // Settings are read once into a local, so URL resolution, header validation,
                // request options and sending in this call all use the same settings object.
                var ______rs = _settings;
                // The template has no placeholders, so the fixed path goes straight to
                // BuildRelativeUri together with Client and the configured UrlResolution mode.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/jobs/summary", ______rs.UrlResolution));
                // Sets the Authorization header to the fixed value "Bearer" and passes the
                // ValidateHeaders setting through. The value does not depend on any argument or
                // call.
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                // Options configured for the ISyviRaApi interface type are applied to each request
                // before the per-call properties below are added.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // The method name and the unexpanded path template are stored as request
                // properties so that handlers later in the HttpClient pipeline can tell which call
                // produced a request.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetJobsSummaryAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/jobs/summary");
                // The argument array is attached only when CaptureMethodArguments is set.
                // Otherwise it is built and dropped.
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Request and response types are the same wrapper type. The final flag is false
                // here, while the methods that send a serialized body pass the Buffered setting in
                // that position. CancellationToken.None means callers cannot cancel this request.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.JobSummary>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.JobSummary>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DocumentTemplateDto>>> GetDocumentTemplatesAsync(bool includeInactive)
            {
                // includeInactive is boxed into the array so it can be recorded as a request
                // property if argument capture is on.
                var ______arguments = new object[] { includeInactive };
                var ______rs = _settings;
                // Decides once whether default URL formatting applies. The answer chooses between
                // a plain ToString and the configurable formatter for the query value.
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // The query builder starts from the bare path. The query value is added to it
                // before the URI is built.
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/documents/templates", false);
                // With default formatting, bool.ToString sends the capitalized text "True" or
                // "False". Otherwise FormatUrlParameter gets the value, its attribute provider
                // field and typeof(bool). The key is added as pre-escaped text.
                ______queryBuilder.AddPreEscapedKey("includeInactive", ______formattingDefault ? includeInactive.ToString() : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, includeInactive, ______includeInactiveAttributeProvider, typeof(bool)), false);
                // The URI comes from queryBuilder.Build(), so the query string is already part of
                // the relative URI when the request message is created.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), ______rs.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetDocumentTemplatesAsync");
                // The recorded template is the bare path without the query string, so handlers see
                // the same template whatever includeInactive is.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/documents/templates");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Deserializes into a wrapper holding a list of templates. The flags match the
                // other bodyless GET calls.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DocumentTemplateDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DocumentTemplateDto>>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>> GetDocumentTemplateAsync(global::System.Guid id)
            {
                // The Guid is boxed here only for optional capture. Route formatting below uses
                // the typed value.
                var ______arguments = new object[] { id };
                var ______rs = _settings;
                // This choice picks which BuildRequestPath overload runs: a preformatted string
                // when custom formatting is on, or the raw Guid with a null format when it is off.
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // In "/api/documents/templates/{id}" the brace opens at index 25 and "{id}" is
                // four characters long, so the span (25, 29) runs from start inclusive to end
                // exclusive. AllowUnmatchedRouteParameters is passed through, and any edit to the
                // template text also needs these offsets moved.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, !______formattingDefault ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/documents/templates/{id}", ______rs.AllowUnmatchedRouteParameters, ((25, 29), global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/documents/templates/{id}", ______rs.AllowUnmatchedRouteParameters, (25, 29), id, null), ______rs.UrlResolution));
                // The header is set after the URI is built. It does not depend on the id.
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetDocumentTemplateAsync");
                // The template is stored with "{id}" unexpanded, so the same property value is
                // recorded for every id.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/documents/templates/{id}");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Returns the runner's task directly without awaiting it.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.DocumentTemplateDto>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>> GetProjectDocumentTemplatesAsync(global::System.Guid id)
            {
                // Only the project id is captured. This call sends no body.
                var ______arguments = new object[] { id };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // "/api/projects/" is 14 characters long, so "{id}" spans (14, 18). The two
                // branches differ only in whether the Guid is formatted before the path is built.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, !______formattingDefault ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/document-templates", ______rs.AllowUnmatchedRouteParameters, ((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/document-templates", ______rs.AllowUnmatchedRouteParameters, (14, 18), id, null), ______rs.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetProjectDocumentTemplatesAsync");
                // The template keeps both the placeholder and the trailing "/document-templates"
                // segment.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}/document-templates");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The response wrapper holds a single ProjectDocumentTemplatesResponse, not a
                // list.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDocumentTemplatesResponse>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DimensionRuleDto>>> GetDimensionRulesAsync(global::System.Guid projectId)
            {
                // The parameter is named projectId, matching the placeholder name in the template
                // below.
                var ______arguments = new object[] { projectId };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // "{projectId}" is 11 characters starting at index 14, so its span is (14, 25).
                // The same offsets appear in every template that starts with
                // "/api/projects/{projectId}".
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, !______formattingDefault ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/dimension-rules", ______rs.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/dimension-rules", ______rs.AllowUnmatchedRouteParameters, (14, 25), projectId, null), ______rs.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "GetDimensionRulesAsync");
                // Records the template before any optional argument capture, in the same order as
                // the other methods.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/dimension-rules");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Deserializes into a wrapper holding a list of dimension rules.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DimensionRuleDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.DimensionRuleDto>>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedDimensionDto>> UpdateDimensionDefaultAsync(global::System.Guid projectId, global::System.Guid dimensionId, global::SyviRa.Admin.Models.UpdateDimensionDefaultRequest request)
            {
                // The captured array holds both route ids and the body object, in parameter order.
                var ______arguments = new object[] { projectId, dimensionId, request };
                var ______rs = _settings;
                // Unlike the single-placeholder reads, both branches here format each id to a
                // string, using FormatInvariant with a null format when default formatting
                // applies.
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // The HTTP method comes from the ______httpMethod field, not from an HttpMethod
                // constant. "{projectId}" spans (14, 25), "/captures/dimensions/" adds 21
                // characters to reach 46, and "{dimensionId}" is 13 characters, ending at 59.
                var @______request = new global::System.Net.Http.HttpRequestMessage(______httpMethod, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/dimensions/{dimensionId}", ______rs.AllowUnmatchedRouteParameters, ((14, 25), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(projectId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ((46, 59), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(dimensionId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, dimensionId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))), ______rs.UrlResolution));
                // The body is serialized from request with the Default serialization method. Its
                // last argument is the inverse of Buffered, which matches the Buffered flag passed
                // to SendAsync below.
                @______request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateDimensionDefaultRequest>(______rs, request, global::Refit.BodySerializationMethod.Default, !______rs.Buffered);
                // The header is set after Content is assigned. Setting it does not touch the body.
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateDimensionDefaultAsync");
                // The recorded template keeps both placeholders, so requests for different
                // dimensions share one template value.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/dimensions/{dimensionId}");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Buffered goes in the final flag, so sending uses the same mode as the body
                // content built above.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedDimensionDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedDimensionDto>>(Client, @______request, ______rs, false, true, ______rs.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedFeatureDto>> UpdateFeatureDefaultAsync(global::System.Guid projectId, global::System.Guid featureId, global::SyviRa.Admin.Models.UpdateFeatureDefaultRequest request)
            {
                // The featureId and the body are captured together with projectId.
                var ______arguments = new object[] { projectId, featureId, request };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // The method comes from the ______httpMethod0 field. After "{projectId}" at (14,
                // 25), "/captures/features/" moves to 44, and "{featureId}" is 11 characters, so
                // its span is (44, 55).
                var @______request = new global::System.Net.Http.HttpRequestMessage(______httpMethod0, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/features/{featureId}", ______rs.AllowUnmatchedRouteParameters, ((14, 25), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(projectId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ((44, 55), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(featureId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, featureId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))), ______rs.UrlResolution));
                // Same body rule as the dimension update: Default serialization, with the
                // streaming flag as the inverse of Buffered.
                @______request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateFeatureDefaultRequest>(______rs, request, global::Refit.BodySerializationMethod.Default, !______rs.Buffered);
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateFeatureDefaultAsync");
                // The template differs from the dimension update only in the
                // "features/{featureId}" tail.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/features/{featureId}");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The response wrapper holds a CapturedFeatureDto. The buffering flag again
                // follows the settings.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedFeatureDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedFeatureDto>>(Client, @______request, ______rs, false, true, ______rs.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>> UpdateCustomPropertyDefaultAsync(global::System.Guid projectId, global::System.Guid propertyId, global::SyviRa.Admin.Models.UpdateCustomPropertyDefaultRequest request)
            {
                // propertyId is the second route value, and request is the body.
                var ______arguments = new object[] { projectId, propertyId, request };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // The method comes from the ______httpMethod1 field.
                // "/captures/custom-properties/" is 28 characters after index 25, reaching 53, and
                // "{propertyId}" is 12 characters, so its span is (53, 65).
                var @______request = new global::System.Net.Http.HttpRequestMessage(______httpMethod1, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/custom-properties/{propertyId}", ______rs.AllowUnmatchedRouteParameters, ((14, 25), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(projectId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))), ((53, 65), ______formattingDefault ? global::Refit.GeneratedRequestRunner.FormatInvariant(propertyId, null) : global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, propertyId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))), ______rs.UrlResolution));
                // The body is serialized as UpdateCustomPropertyDefaultRequest. The streaming flag
                // is the inverse of Buffered, as in the other two updates.
                @______request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.UpdateCustomPropertyDefaultRequest>(______rs, request, global::Refit.BodySerializationMethod.Default, !______rs.Buffered);
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "UpdateCustomPropertyDefaultAsync");
                // The longest template in this class. Its second span depends on the exact
                // spelling of "custom-properties".
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/custom-properties/{propertyId}");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Returns a wrapper around CapturedCustomPropertyDto and passes Buffered through
                // like the other body-sending calls.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>(Client, @______request, ______rs, false, true, ______rs.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>> CreateFusionCatalogAsync(global::System.Guid projectId, global::SyviRa.Core.Cad.CreateFusionCatalogRequest request)
            {
                // Request and response types here come from the SyviRa.Core.Cad namespace, not
                // from the admin models.
                var ______arguments = new object[] { projectId, request };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // A POST with a single route value at (14, 25). It uses the same raw or
                // preformatted split as the GET methods.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, !______formattingDefault ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/fusion-catalog", ______rs.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/fusion-catalog", ______rs.AllowUnmatchedRouteParameters, (14, 25), projectId, null), ______rs.UrlResolution));
                // The catalog request is serialized as the body using the shared buffering rule.
                @______request.Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Core.Cad.CreateFusionCatalogRequest>(______rs, request, global::Refit.BodySerializationMethod.Default, !______rs.Buffered);
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "CreateFusionCatalogAsync");
                // Records the bare catalog template for pipeline handlers.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/fusion-catalog");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Returns a wrapper around FusionCatalogStatus and passes Buffered as the final
                // flag.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>>(Client, @______request, ______rs, false, true, ______rs.Buffered, global::System.Threading.CancellationToken.None);
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CadMasterArchiveDto>> ArchiveCadMasterAsync(global::System.Guid id, global::Refit.StreamPart? file, string? cadEngine, string? modelsPath)
            {
                // Every optional value is still placed in the array, so a captured array can hold
                // nulls at the file, cadEngine and modelsPath positions.
                var ______arguments = new object[] { id, file, cadEngine, modelsPath };
                var ______rs = _settings;
                var ______formattingDefault = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(______rs);
                // "{id}" follows "/api/projects/" at (14, 18). The route is built the same way as
                // in GetProjectDocumentTemplatesAsync.
                var @______request = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, !______formattingDefault ? global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/cad-master", ______rs.AllowUnmatchedRouteParameters, ((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(______rs, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/cad-master", ______rs.AllowUnmatchedRouteParameters, (14, 18), id, null), ______rs.UrlResolution));
                // The multipart container, with its fixed boundary literal, is assigned before any
                // parts are added. If all three optional values are null, the request still
                // carries an empty multipart body.
                @______request.Content = new global::System.Net.Http.MultipartFormDataContent("----MyGreatBoundary");
                // The object cast makes this a plain reference test against null. The part uses
                // the StreamPart's Name as the field name, or "file" if Name is null. It uses
                // FileName as the file name, or "file" if that is null or empty. A part with a
                // null Name and an empty FileName is sent as field "file" with file name "file".
                if ((object?)file != null)
                {
                    ((global::System.Net.Http.MultipartFormDataContent)@______request.Content).Add(((global::Refit.MultipartItem)(global::Refit.StreamPart)file!).ToContent(), ((global::Refit.MultipartItem)(global::Refit.StreamPart)file!).Name ?? "file", string.IsNullOrEmpty(((global::Refit.MultipartItem)(global::Refit.StreamPart)file!).FileName) ? "file" : ((global::Refit.MultipartItem)(global::Refit.StreamPart)file!).FileName);
                }
                // Only null leaves the part out. An empty cadEngine string is still sent as an
                // empty form field.
                if ((object?)cadEngine != null)
                {
                    ((global::System.Net.Http.MultipartFormDataContent)@______request.Content).Add(new global::System.Net.Http.StringContent(cadEngine!), "cadEngine");
                }
                // modelsPath is added last, so parts always appear in the order file, cadEngine,
                // modelsPath, for whichever of them are present.
                if ((object?)modelsPath != null)
                {
                    ((global::System.Net.Http.MultipartFormDataContent)@______request.Content).Add(new global::System.Net.Http.StringContent(modelsPath!), "modelsPath");
                }
                // The header is set after all parts are in place. It is the same fixed "Bearer"
                // value used by the JSON calls.
                global::Refit.GeneratedRequestRunner.SetHeader(@______request, """Authorization""", """Bearer""", ______rs.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(@______request, ______rs, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.MethodName, "ArchiveCadMasterAsync");
                // The recorded template keeps "{id}" unexpanded, like the other route templates.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(@______request, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}/cad-master");
                if (______rs.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(@______request, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // The final flag is false whatever Buffered is set to, unlike the calls with
                // serialized bodies. The multipart content above is not built through
                // CreateBodyContent.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CadMasterArchiveDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CadMasterArchiveDto>>(Client, @______request, ______rs, false, true, false, global::System.Threading.CancellationToken.None);
            }
        }
    }
}
