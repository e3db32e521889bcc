/*
 * Implements the read-only lookup-table, capture, variable, model-instance and job calls of
 * ISyviRaApi as HTTP GET requests. Every method follows the same sequence: it boxes its arguments,
 * fills any route placeholder, appends optional query keys, builds the request against the shared
 * Client and _settings, and tags it with the Authorization header and request properties. It then
 * hands the request to GeneratedRequestRunner.SendAsync, whose task is returned unawaited. Client
 * and _settings are the only shared state and are only read, so the methods are independent and
 * need no call order. None of them takes a cancellation token.
 */
#pragma warning disable
namespace Refit.Implementation
{
    using global::System;
    using global::System.IO;
    using global::System.Net;
    using global::System.Net.Http;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using global::Refit;

    internal static partial class GeneratedSyviRa_Admin
    {
        private sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            /// <summary>
            /// Requests the full list of lookup tables from a fixed route with no placeholders or
            /// query keys. The result is whatever SyviRaApiResponse the body deserializes to.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.LookupTableDto>>> GetAllLookupTablesAsync()
            {
                // The array is empty because the method takes no parameters. It is built even when
                // CaptureMethodArguments is off and is then just discarded.
                var ______arguments = new object[] {};
                // Each method in this class uses the default token, so a caller cannot cancel a
                // request through these signatures.
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // The route has no placeholder, so the literal goes straight to BuildRelativeUri,
                // which combines it with Client under the configured UrlResolution mode.
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, "/api/lookuptables", _settings.UrlResolution));
                // Sets the Authorization header to the fixed value "Bearer" before any configured
                // options are added. _settings.ValidateHeaders decides whether the header goes
                // through validation.
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                // Options configured in _settings are attached here, keyed by the ISyviRaApi
                // interface type so that every method of this class receives the same set.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // The method name travels with the request as a property, so code in the client
                // pipeline can tell which call produced a given HttpRequestMessage.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetAllLookupTablesAsync");
                // The template is stored with its placeholders unfilled, so requests to different
                // ids share one template value.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables");
                // The argument array is only exposed on the request when this setting is on;
                // otherwise only the method name and template are attached.
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }
                // Both type arguments are the same SyviRaApiResponse type, so the body is read and
                // returned as one type. isApiResponse false means no Refit ApiResponse wrapper is
                // added, and isTaskResponse true matches the Task return type.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.LookupTableDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.LookupTableDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Fetches one lookup table by its integer id, which fills the single route
            /// placeholder.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>> GetLookupTableByIdAsync(int id)
            {
                // id is boxed into the array in parameter order, so a handler reading
                // MethodArguments finds it at index 0.
                var ______arguments = new object[] { id };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // The pair (18, 22) is the span of "{id}" in the template: the brace sits at index
                // 18 and the span ends before 22. With default formatting the int is passed typed.
                // Otherwise FormatUrlParameter renders it first, with an empty attribute provider
                // and typeof(int). Either way id 42 should replace the span to give
                // /api/lookuptables/42.
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<int>("/api/lookuptables/{id}", _settings.AllowUnmatchedRouteParameters, (18, 22), id) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/lookuptables/{id}", _settings.AllowUnmatchedRouteParameters, ((18, 22), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, id, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(int))));
                // The filled path, not the template, becomes the request URI. Building the request
                // before the path would leave the placeholder in the URL.
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____path, _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetLookupTableByIdAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                // The result is a single LookupTableDto inside the response rather than the list
                // the previous method returns.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LookupTableDto>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Lists the captured models of one project, with projectId as a path segment and no
            /// query string.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedModelDto>>> GetCapturedModelsAsync(System.Guid projectId)
            {
                var ______arguments = new object[] { projectId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // "/api/projects/" is 14 characters long and "{projectId}" is 11, so the span is
                // (14, 25). All of the project routes below share that prefix, which is why the
                // same pair recurs in each of them.
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/captures/models", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/models", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____path, _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetCapturedModelsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/models");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedModelDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedModelDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Fetches the master captured model of a project, optionally narrowed by a
            /// documentType query key.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>> GetMasterModelAsync(System.Guid projectId, string documentType)
            {
                var ______arguments = new object[] { projectId, documentType };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // The "/master" suffix follows the placeholder, so the (14, 25) span is unchanged
                // from the shorter models route.
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/captures/models/master", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/models/master", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                // The query builder starts from the already-filled path, so query keys are
                // appended after the route value is in place.
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder(____path, false);
                // Only a null documentType omits the key; any non-null string is added.
                if (documentType != default(string))
                {
                    // With default formatting the string is passed as it stands. Otherwise it goes
                    // through FormatUrlParameter with this parameter's own attribute provider and
                    // its declared string type.
                    ______queryBuilder.AddPreEscapedKey("documentType", global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? documentType : global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, documentType, ______documentTypeAttributeProvider, typeof(string)), false);
                }

                // Build() joins the path with whatever keys were added. When none were, the URI is
                // just the filled path.
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetMasterModelAsync");
                // The stored template holds only the route. Query keys such as documentType never
                // appear in it.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/models/master");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.CapturedModelDto>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Lists captured dimensions for a project. An optional modelId narrows the list
            /// through the query string.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedDimensionDto>>> GetCapturedDimensionsAsync(System.Guid projectId, System.Nullable<System.Guid> modelId)
            {
                // A Nullable<Guid> without a value boxes to null, so MethodArguments then holds
                // null at index 1 rather than an empty Guid.
                var ______arguments = new object[] { projectId, modelId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/captures/dimensions", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/dimensions", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder(____path, false);
                // When modelId has no value no key is written at all, so the request carries no
                // modelId key rather than an empty one.
                if (modelId.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        // The default path unwraps modelId to a plain Guid and passes a null
                        // format argument.
                        ______queryBuilder.AddFormattedPreEscapedKey<global::System.Guid>("modelId", modelId.Value, null, false);
                    }
                    else
                    {
                        // The custom path passes the nullable itself and typeof(Nullable<Guid>),
                        // so a custom formatter sees the declared parameter type rather than the
                        // unwrapped Guid.
                        ______queryBuilder.AddPreEscapedKey("modelId", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, modelId, ______modelIdAttributeProvider, typeof(global::System.Nullable<global::System.Guid>)), false);
                    }
                }

                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetCapturedDimensionsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/dimensions");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedDimensionDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedDimensionDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Same shape as the dimensions call, aimed at the features route and returning
            /// CapturedFeatureDto items.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedFeatureDto>>> GetCapturedFeaturesAsync(System.Guid projectId, System.Nullable<System.Guid> modelId)
            {
                var ______arguments = new object[] { projectId, modelId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/captures/features", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/features", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder(____path, false);
                if (modelId.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<global::System.Guid>("modelId", modelId.Value, null, false);
                    }
                    else
                    {
                        // Uses ______modelIdAttributeProvider0. Each method refers to its own
                        // provider field even when the parameter name repeats.
                        ______queryBuilder.AddPreEscapedKey("modelId", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, modelId, ______modelIdAttributeProvider0, typeof(global::System.Nullable<global::System.Guid>)), false);
                    }
                }

                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetCapturedFeaturesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/features");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedFeatureDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedFeatureDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Same shape again for the custom-properties route, returning
            /// CapturedCustomPropertyDto items.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>> GetCapturedCustomPropertiesAsync(System.Guid projectId, System.Nullable<System.Guid> modelId)
            {
                var ______arguments = new object[] { projectId, modelId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // The hyphen in "custom-properties" comes after the placeholder, so the span stays
                // (14, 25).
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/captures/custom-properties", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/captures/custom-properties", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder(____path, false);
                if (modelId.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<global::System.Guid>("modelId", modelId.Value, null, false);
                    }
                    else
                    {
                        // This method's modelId uses ______modelIdAttributeProvider1, the third
                        // distinct provider for a parameter of that name.
                        ______queryBuilder.AddPreEscapedKey("modelId", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, modelId, ______modelIdAttributeProvider1, typeof(global::System.Nullable<global::System.Guid>)), false);
                    }
                }

                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetCapturedCustomPropertiesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/custom-properties");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.CapturedCustomPropertyDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Lists a project's variables. It has the same single-placeholder, no-query shape as
            /// GetCapturedModelsAsync.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.VariableDto>>> GetVariablesAsync(System.Guid projectId)
            {
                var ______arguments = new object[] { projectId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // As in the other project routes, the span (14, 25) covers "{projectId}" and no
                // query builder follows, so this path is final.
                string ____path = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings) ? global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{projectId}/variables", _settings.AllowUnmatchedRouteParameters, (14, 25), projectId) : global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{projectId}/variables", _settings.AllowUnmatchedRouteParameters, ((14, 25), global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, global::Refit.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))));
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ____path, _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetVariablesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/variables");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.VariableDto>>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.VariableDto>>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Returns one page of model instances. Page number and size are always sent, while
            /// project and status filters are sent only when given.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedModelInstancesResult>> GetModelInstancesAsync(int pageNumber, int pageSize, System.Nullable<System.Guid> projectId, System.Nullable<int> status)
            {
                // The array follows the parameter order: pageNumber, pageSize, projectId, status.
                // Absent filters appear as null entries.
                var ______arguments = new object[] { pageNumber, pageSize, projectId, status };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // This route has no placeholder, so the query builder starts from the literal and
                // the path-building step is skipped.
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/model-instances", false);
                // pageNumber is a plain int and is always added. No range check is made here, so
                // zero or negative values are sent as given.
                if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    ______queryBuilder.AddFormattedPreEscapedKey<int>("pageNumber", pageNumber, null, false);
                }
                else
                {
                    ______queryBuilder.AddPreEscapedKey("pageNumber", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, pageNumber, ______pageNumberAttributeProvider0, typeof(int)), false);
                }

                // pageSize is added unconditionally in the same way, directly after pageNumber.
                if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    ______queryBuilder.AddFormattedPreEscapedKey<int>("pageSize", pageSize, null, false);
                }
                else
                {
                    ______queryBuilder.AddPreEscapedKey("pageSize", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, pageSize, ______pageSizeAttributeProvider0, typeof(int)), false);
                }

                // Here projectId is an optional query key, whereas the capture and variable routes
                // carry it as a required path segment.
                if (projectId.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<global::System.Guid>("projectId", projectId.Value, null, false);
                    }
                    else
                    {
                        ______queryBuilder.AddPreEscapedKey("projectId", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, ______projectIdAttributeProvider, typeof(global::System.Nullable<global::System.Guid>)), false);
                    }
                }

                // status is a nullable int and is added after projectId only when it has a value.
                if (status.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<int>("status", status.Value, null, false);
                    }
                    else
                    {
                        // The custom path passes the whole Nullable<int> with its declared type,
                        // matching how the nullable Guid filters are handled.
                        ______queryBuilder.AddPreEscapedKey("status", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, status, ______statusAttributeProvider, typeof(global::System.Nullable<int>)), false);
                    }
                }

                // With default formatting, pageNumber 2, pageSize 20 and no filters should give
                // /api/model-instances?pageNumber=2&pageSize=20 as the relative URI.
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetModelInstancesAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/model-instances");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                // The body is read as a PagedModelInstancesResult inside SyviRaApiResponse.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedModelInstancesResult>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedModelInstancesResult>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
            /// <summary>
            /// Returns one page of jobs. It mirrors GetModelInstancesAsync, but its parameters and
            /// query keys come in the order status then projectId.
            /// </summary>
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedJobsResult>> GetJobsAsync(int pageNumber, int pageSize, System.Nullable<int> status, System.Nullable<System.Guid> projectId)
            {
                // Because status precedes projectId here, handlers reading MethodArguments find
                // status at index 2 and projectId at index 3, the reverse of the model-instances
                // call.
                var ______arguments = new object[] { pageNumber, pageSize, status, projectId };
                var ______cancellationToken = default(global::System.Threading.CancellationToken);
                // Like the model-instances route, the jobs route has no placeholder and starts the
                // builder from the literal path.
                var ______queryBuilder = new global::Refit.GeneratedQueryStringBuilder("/api/jobs", false);
                // pageNumber is always written first, with no range check, using this method's own
                // ______pageNumberAttributeProvider1 on the custom path.
                if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    ______queryBuilder.AddFormattedPreEscapedKey<int>("pageNumber", pageNumber, null, false);
                }
                else
                {
                    ______queryBuilder.AddPreEscapedKey("pageNumber", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, pageNumber, ______pageNumberAttributeProvider1, typeof(int)), false);
                }

                // pageSize follows unconditionally, using ______pageSizeAttributeProvider1 on the
                // custom path.
                if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                {
                    ______queryBuilder.AddFormattedPreEscapedKey<int>("pageSize", pageSize, null, false);
                }
                else
                {
                    ______queryBuilder.AddPreEscapedKey("pageSize", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, pageSize, ______pageSizeAttributeProvider1, typeof(int)), false);
                }

                // The status key is written only when a status value is given, and it comes before
                // projectId in the query.
                if (status.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<int>("status", status.Value, null, false);
                    }
                    else
                    {
                        ______queryBuilder.AddPreEscapedKey("status", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, status, ______statusAttributeProvider0, typeof(global::System.Nullable<int>)), false);
                    }
                }

                // The projectId key is written last and only when it has a value.
                if (projectId.HasValue)
                {
                    if (global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(_settings))
                    {
                        ______queryBuilder.AddFormattedPreEscapedKey<global::System.Guid>("projectId", projectId.Value, null, false);
                    }
                    else
                    {
                        ______queryBuilder.AddPreEscapedKey("projectId", global::Refit.GeneratedRequestRunner.FormatUrlParameter(_settings, projectId, ______projectIdAttributeProvider0, typeof(global::System.Nullable<global::System.Guid>)), false);
                    }
                }

                // With default formatting, pageNumber 1, pageSize 50 and status 3 with no project
                // should give /api/jobs?pageNumber=1&pageSize=50&status=3.
                var ______requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Get, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, ______queryBuilder.Build(), _settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(______requestMessage, "Authorization", "Bearer", _settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(______requestMessage, _settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "GetJobsAsync");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(______requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/jobs");
                if (_settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<object[]>(______requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, ______arguments);
                }

                // The body is read as a PagedJobsResult inside SyviRaApiResponse, and the task is
                // returned unawaited.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedJobsResult>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.PagedJobsResult>>(
                    Client,
                    ______requestMessage,
                    _settings,
                    isApiResponse: false,
                    isTaskResponse: true,
                    isValueTaskResponse: false,
                    ______cancellationToken);
            }
        }
    }
}
#pragma warning restore
