#nullable disable
#pragma warning disable
namespace Refit.Implementation
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("InterfaceStubGeneratorV3", "15.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::RefitInternalGenerated.SyviRa_Admin.Preserve]
    [global::System.Reflection.Obfuscation(Exclude = true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static partial class GeneratedSyviRa_Admin
    {
        [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(global::Refit.Implementation.GeneratedSyviRa_Admin))]
        internal static void Initialize()
        {
            global::Refit.RestService.RegisterGeneratedFactory<global::SyviRa.Admin.Services.ISyviRaApi>(
                static (client, requestBuilder) => new SyviRaAdminServicesISyviRaApi(client, requestBuilder));
            global::Refit.RestService.RegisterGeneratedSettingsFactory<global::SyviRa.Admin.Services.ISyviRaApi>(
                static (client, settings) => new SyviRaAdminServicesISyviRaApi(client, settings));
            global::Refit.RestService.RegisterGeneratedFactory<global::SyviRa.Admin.Services.IProjectPackagesApi>(
                static (client, requestBuilder) => new SyviRaAdminServicesIProjectPackagesApi(client, requestBuilder));
            global::Refit.RestService.RegisterGeneratedSettingsFactory<global::SyviRa.Admin.Services.IProjectPackagesApi>(
                static (client, settings) => new SyviRaAdminServicesIProjectPackagesApi(client, settings));
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("InterfaceStubGeneratorV3", "15.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.SyviRa_Admin.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private sealed partial class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            public global::System.Net.Http.HttpClient Client { get; }

            private readonly global::Refit.IRequestBuilder _requestBuilder;
            private readonly global::Refit.RefitSettings _settings;

            public SyviRaAdminServicesISyviRaApi(global::System.Net.Http.HttpClient client, global::Refit.IRequestBuilder requestBuilder)
            {
                Client = client;
                _requestBuilder = requestBuilder;
                _settings = requestBuilder.Settings;
            }

            public SyviRaAdminServicesISyviRaApi(global::System.Net.Http.HttpClient client, global::Refit.RefitSettings settings)
            {
                Client = client;
                _settings = settings!;
            }

            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>> CancelFusionCatalogAsync(global::System.Guid projectId, global::System.Guid requestId)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting1 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client2 = Client;
                string path4 = "/api/projects/{projectId}/fusion-catalog/{requestId}";
                bool allowUnmatchedRouteParameters = settings.AllowUnmatchedRouteParameters;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client2, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path4, allowUnmatchedRouteParameters,
                    [
                        ((14, 25), usesNonInvariantCultureFormatting1 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(projectId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, projectId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))),
                        ((41, 52), usesNonInvariantCultureFormatting1 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(requestId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, requestId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                    ]), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "CancelFusionCatalogAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/fusion-catalog/{requestId}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { projectId, requestId });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Core.Cad.FusionCatalogStatus>>(Client, requestMessage, settings, false, true, false);
            }

            public global::System.Threading.Tasks.Task DeleteSqlProfileAsync(string name)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting2 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::Refit.Implementation.GeneratedQueryStringBuilder generatedQueryStringBuilder3 = new global::Refit.Implementation.GeneratedQueryStringBuilder("/api/sql-connection-profiles", false);
                if (name is not null)
                {
                    generatedQueryStringBuilder3.AddPreEscapedKey("name", usesNonInvariantCultureFormatting2 ? name : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, name, ______nameAttributeProvider, typeof(string)), false);
                }

                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, generatedQueryStringBuilder3.Build(), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteSqlProfileAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/sql-connection-profiles");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { name });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage, settings, false);
            }

            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteUserAsync(string id)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting3 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client2 = Client;
                string path4 = "/api/auth/users/{id}";
                bool allowUnmatchedRouteParameters = settings.AllowUnmatchedRouteParameters;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client2, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path4, allowUnmatchedRouteParameters,
                    [
                        ((16, 20), usesNonInvariantCultureFormatting3 ? id : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(string)))
                    ]), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteUserAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/auth/users/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<object>, global::SyviRa.Admin.Models.SyviRaApiResponse<object>>(Client, requestMessage, settings, false, true, false);
            }

            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteProjectAsync(global::System.Guid id, bool force)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting4 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::Refit.Implementation.GeneratedQueryStringBuilder generatedQueryStringBuilder5;
                global::System.Net.Http.HttpRequestMessage requestMessage11;
                string text7;
                if (!usesNonInvariantCultureFormatting4)
                {
                    string path10 = "/api/projects/{id}";
                    bool allowUnmatchedRouteParameters1 = settings.AllowUnmatchedRouteParameters;
                    text7 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path10, allowUnmatchedRouteParameters1,
                        [
                            ((14, 18), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                        ]);
                }
                else
                {
                    text7 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{id}", settings.AllowUnmatchedRouteParameters, (14, 18), id, null);
                }

                generatedQueryStringBuilder5 = new global::Refit.Implementation.GeneratedQueryStringBuilder(text7, false);
                generatedQueryStringBuilder5.AddPreEscapedKey("force", usesNonInvariantCultureFormatting4 ? force.ToString() : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, force, ______forceAttributeProvider, typeof(bool)), false);
                requestMessage11 = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, generatedQueryStringBuilder5.Build(), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage11, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage11, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage11, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteProjectAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage11, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage11, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, force });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<object>, global::SyviRa.Admin.Models.SyviRaApiResponse<object>>(Client, requestMessage11, settings, false, true, false);
            }

            public global::System.Threading.Tasks.Task DeleteWorkspaceAsync(global::System.Guid id, bool force)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting5 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::Refit.Implementation.GeneratedQueryStringBuilder generatedQueryStringBuilder6;
                global::System.Net.Http.HttpRequestMessage requestMessage6;
                string text8;
                if (!usesNonInvariantCultureFormatting5)
                {
                    string path11 = "/api/groups/{id}";
                    bool allowUnmatchedRouteParameters2 = settings.AllowUnmatchedRouteParameters;
                    text8 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path11, allowUnmatchedRouteParameters2,
                        [
                            ((12, 16), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                        ]);
                }
                else
                {
                    text8 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/groups/{id}", settings.AllowUnmatchedRouteParameters, (12, 16), id, null);
                }

                generatedQueryStringBuilder6 = new global::Refit.Implementation.GeneratedQueryStringBuilder(text8, false);
                generatedQueryStringBuilder6.AddPreEscapedKey("force", usesNonInvariantCultureFormatting5 ? force.ToString() : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, force, ______forceAttributeProvider0, typeof(bool)), false);
                requestMessage6 = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Delete, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(Client, generatedQueryStringBuilder6.Build(), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage6, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage6, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage6, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteWorkspaceAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage6, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/groups/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage6, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, force });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage6, settings, false);
            }

            public global::System.Threading.Tasks.Task DeleteUserGroupAsync(global::System.Guid id)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting6 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client3 = Client;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                string text9;
                if (!usesNonInvariantCultureFormatting6)
                {
                    string path12 = "/api/usergroups/{id}";
                    bool allowUnmatchedRouteParameters3 = settings.AllowUnmatchedRouteParameters;
                    text9 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path12, allowUnmatchedRouteParameters3,
                        [
                            ((16, 20), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                        ]);
                }
                else
                {
                    text9 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/usergroups/{id}", settings.AllowUnmatchedRouteParameters, (16, 20), id, null);
                }

                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client3, text9, settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteUserGroupAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/usergroups/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage, settings, false);
            }

            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<object>> DeleteLookupTableAsync(int id)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting7 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client4 = Client;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                string text10;
                if (!usesNonInvariantCultureFormatting7)
                {
                    string path13 = "/api/lookuptables/{id}";
                    bool allowUnmatchedRouteParameters4 = settings.AllowUnmatchedRouteParameters;
                    text10 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path13, allowUnmatchedRouteParameters4,
                        [
                            ((18, 22), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(int)))
                        ]);
                }
                else
                {
                    text10 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<int>("/api/lookuptables/{id}", settings.AllowUnmatchedRouteParameters, (18, 22), id);
                }

                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client4, text10, settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteLookupTableAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/lookuptables/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<object>, global::SyviRa.Admin.Models.SyviRaApiResponse<object>>(Client, requestMessage, settings, false, true, false);
            }

            public global::System.Threading.Tasks.Task DeleteCapturedDimensionAsync(global::System.Guid projectId, global::System.Guid dimensionId)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting8 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client5 = Client;
                string path14 = "/api/projects/{projectId}/captures/dimensions/{dimensionId}";
                bool allowUnmatchedRouteParameters5 = settings.AllowUnmatchedRouteParameters;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client5, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path14, allowUnmatchedRouteParameters5,
                    [
                        ((14, 25), usesNonInvariantCultureFormatting8 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(projectId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, projectId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))),
                        ((46, 59), usesNonInvariantCultureFormatting8 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(dimensionId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, dimensionId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                    ]), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteCapturedDimensionAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/captures/dimensions/{dimensionId}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { projectId, dimensionId });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage, settings, false);
            }

            public global::System.Threading.Tasks.Task DeleteVariableAsync(global::System.Guid projectId, global::System.Guid variableId)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting9 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client6 = Client;
                string path15 = "/api/projects/{projectId}/variables/{variableId}";
                bool allowUnmatchedRouteParameters6 = settings.AllowUnmatchedRouteParameters;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client6, global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path15, allowUnmatchedRouteParameters6,
                    [
                        ((14, 25), usesNonInvariantCultureFormatting9 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(projectId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, projectId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid))),
                        ((36, 48), usesNonInvariantCultureFormatting9 ? global::Refit.Implementation.GeneratedRequestRunner.FormatInvariant<global::System.Guid>(variableId, null) : global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, variableId, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                    ]), settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteVariableAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/projects/{projectId}/variables/{variableId}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { projectId, variableId });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage, settings, false);
            }

            public global::System.Threading.Tasks.Task DeleteModelInstanceAsync(global::System.Guid id)
            {
                global::Refit.RefitSettings settings = _settings;
                bool usesNonInvariantCultureFormatting10 = global::Refit.Implementation.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings);
                global::System.Net.Http.HttpMethod httpMethod = global::System.Net.Http.HttpMethod.Delete;
                global::System.Net.Http.HttpClient client7 = Client;
                global::System.Net.Http.HttpRequestMessage requestMessage;
                string text11;
                if (!usesNonInvariantCultureFormatting10)
                {
                    string path16 = "/api/model-instances/{id}";
                    bool allowUnmatchedRouteParameters7 = settings.AllowUnmatchedRouteParameters;
                    text11 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath(path16, allowUnmatchedRouteParameters7,
                        [
                            ((21, 25), global::Refit.Implementation.GeneratedRequestRunner.FormatUrlParameter(settings, id, global::Refit.Implementation.GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)))
                        ]);
                }
                else
                {
                    text11 = global::Refit.Implementation.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/model-instances/{id}", settings.AllowUnmatchedRouteParameters, (21, 25), id, null);
                }

                requestMessage = new global::System.Net.Http.HttpRequestMessage(httpMethod, global::Refit.Implementation.GeneratedRequestRunner.BuildRelativeUri(client7, text11, settings.UrlResolution));
                global::Refit.Implementation.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.Implementation.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, "DeleteModelInstanceAsync");
                global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, "/api/model-instances/{id}");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.Implementation.GeneratedRequestRunner.AddRequestProperty<object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }

                return global::Refit.Implementation.GeneratedRequestRunner.SendVoidAsync(Client, requestMessage, settings, false);
            }
        }
    }
}
#pragma warning restore
#nullable restore
