/*
 * Turns each call on an admin API interface into an HTTP POST and hands it to Refit's
 * GeneratedRequestRunner, which sends it and reads the response. Every method follows one
 * sequence. It copies the shared settings, builds the path (filling in {id} for the project and
 * group routes), creates the request with a serialized body, a multipart form or no body, and sets
 * the Authorization header (every method except LoginAsync). It then applies configured options,
 * tags the request with its method name and path template, optionally captures the arguments, and
 * sends through the shared Client. The settings object and the HttpClient are the only shared
 * state, and nothing here reassigns either.
 */
namespace Refit.Implementation {
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Text.Json;
    using System.Threading.Tasks;
    
    #nullable disable
    /// <inheritdoc />
    [global::System.CodeDom.Compiler.GeneratedCode("InterfaceStubGeneratorV3", "15.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::RefitInternalGenerated.SyviRa_Admin.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class GeneratedSyviRa_Admin {
        /// <inheritdoc />
        [global::System.CodeDom.Compiler.GeneratedCode("InterfaceStubGeneratorV3", "15.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::RefitInternalGenerated.SyviRa_Admin.Preserve]
        [global::System.Reflection.Obfuscation(Exclude=true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        sealed class SyviRaAdminServicesISyviRaApi : global::SyviRa.Admin.Services.ISyviRaApi
        {
            /// <summary>
            /// Settings shared by every call. Each method copies the reference into a local named
            /// settings once and takes from it the URL resolution mode, header validation,
            /// buffering, unmatched-route handling and argument capture for that one request. It is
            /// also passed whole to CreateBodyContent, AddConfiguredRequestOptions and the send
            /// call.
            /// </summary>
            private readonly global::Refit.RefitSettings _settings;
            
            /// <summary>
            /// HttpClient that every request is resolved against and sent through. BuildRelativeUri
            /// receives it along with each path and settings.UrlResolution, and each send call
            /// receives it as its first argument. The property has no setter, so it can only be
            /// assigned during construction and stays the same client afterwards.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }
            /// <summary>
            /// Posts the profile as the request body and completes with no value, because it uses
            /// SendVoidAsync instead of SendAsync and hands nothing from the response back to the
            /// caller. The steps around that call are the same ones every other method here
            /// follows: build the body, set the header, apply options, attach metadata, optionally
            /// capture arguments, then send.
            /// </summary>
            public global::System.Threading.Tasks.Task SaveSqlProfileAsync(global::SyviRa.Admin.Views.SqlConnectionProfile profile)
            {
                var settings = _settings;
                // The last argument is the inverse of settings.Buffered: Buffered true gives false
                // here, and Buffered false gives true. The same setting is passed again to the
                // send call, so one Buffered switch governs both how this body content is created
                // and how the request is sent.
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/sql-connection-profiles""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Views.SqlConnectionProfile>(settings, profile, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                // The Authorization header receives the literal value Bearer, and
                // settings.ValidateHeaders is passed so SetHeader can decide whether to validate
                // it. No value from the method's arguments is added to this header.
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                // Options configured in settings for this interface type are applied before the
                // per-call properties below. The method name and path template are therefore added
                // after whatever the configuration put on the request.
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // Tags the request with the name of the calling method. The next line adds the
                // unexpanded path template, so code reading the request's options can tell which
                // call produced it without parsing the URL.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """SaveSqlProfileAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/sql-connection-profiles""");
                // Argument capture is opt-in. Only when CaptureMethodArguments is true are the
                // arguments boxed into an object array in parameter order and stored on the
                // request. When it is false, no array is allocated.
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { profile });
                }
                
                // CancellationToken.None is passed here and in every other send call, so a caller
                // cannot cancel any request through these methods. The returned Task comes
                // straight from the runner without being awaited in this method.
                return global::Refit.GeneratedRequestRunner.SendVoidAsync(
                    Client,
                    requestMessage,
                    settings,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::System.String>> GetImportDatabasesAsync(global::SyviRa.Admin.Views.SqlImportConnection connection)
            {
                // Same steps as the profile save, but the connection is posted to the databases
                // lookup endpoint and the response is read as a list of strings.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/lookup-table-import/databases""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Views.SqlImportConnection>(settings, connection, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """GetImportDatabasesAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/lookup-table-import/databases""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { connection });
                }
                
                // Both type arguments name the same list type. The two literal flags false and
                // true appear unchanged in every SendAsync call here; only the buffering argument
                // varies between methods.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::System.String>, global::System.Collections.Generic.List<global::System.String>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlImportTable>> GetImportTablesAsync(global::SyviRa.Admin.Views.SqlImportConnection connection)
            {
                // Posts the same SqlImportConnection type that GetImportDatabasesAsync and
                // ReadImportTableAsync post. Only the path and the result type differ, and here
                // the result is read as a list of SqlImportTable.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/lookup-table-import/tables""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Views.SqlImportConnection>(settings, connection, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """GetImportTablesAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/lookup-table-import/tables""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { connection });
                }
                
                // The response is read as a list of SqlImportTable, and this send follows
                // settings.Buffered like the other body-carrying lookups.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlImportTable>, global::System.Collections.Generic.List<global::SyviRa.Admin.Views.SqlImportTable>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Views.SqlImportResult> ReadImportTableAsync(global::SyviRa.Admin.Views.SqlImportConnection connection)
            {
                // Returns a single SqlImportResult object rather than a list. Apart from the path
                // and result type, the request is built exactly as for the table and database
                // lookups.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/lookup-table-import/read""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Views.SqlImportConnection>(settings, connection, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """ReadImportTableAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/lookup-table-import/read""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { connection });
                }
                
                // Both type arguments are SqlImportResult, so the caller receives that one object
                // once the task completes.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Views.SqlImportResult, global::SyviRa.Admin.Views.SqlImportResult>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::System.String>> GetRegistrationDatabasesAsync(global::SyviRa.Admin.Models.RegistrationConnection connection)
            {
                // Posts a RegistrationConnection to the customer-registration databases endpoint
                // and reads back a list of strings. It mirrors GetImportDatabasesAsync but uses a
                // different connection type and a path under /api/admin.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/admin/customer-registration/databases""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.RegistrationConnection>(settings, connection, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """GetRegistrationDatabasesAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/admin/customer-registration/databases""");
                if (settings.CaptureMethodArguments)
                {
                    // The captured array holds just the connection, since this method has a single
                    // parameter.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { connection });
                }
                
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::System.String>, global::System.Collections.Generic.List<global::System.String>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryColumn>> GetRegistrationColumnsAsync(global::SyviRa.Admin.Models.RegistrationColumnsRequest request)
            {
                // The argument here has its own request type rather than a connection type. It is
                // serialized whole as the body and becomes the sole element of the captured
                // arguments array.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/admin/customer-registration/columns""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.RegistrationColumnsRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """GetRegistrationColumnsAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/admin/customer-registration/columns""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // The response is read as a list of RegistrationDirectoryColumn, with buffering
                // taken from settings.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryColumn>, global::System.Collections.Generic.List<global::SyviRa.Admin.Models.RegistrationDirectoryColumn>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.RegistrationMessage> TestCustomerRegistrationAsync(global::SyviRa.Admin.Models.CustomerRegistrationTestRequest request)
            {
                // Posts a CustomerRegistrationTestRequest to the registration test endpoint and
                // reads back a single RegistrationMessage. The header, options and metadata steps
                // are unchanged from the other registration calls.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/admin/customer-registration/test""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.CustomerRegistrationTestRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """TestCustomerRegistrationAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/admin/customer-registration/test""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // The result is one RegistrationMessage, not a list, and buffering follows
                // settings.Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.RegistrationMessage, global::SyviRa.Admin.Models.RegistrationMessage>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.LicenseActivationResult> ActivateLicenseAsync(global::SyviRa.Admin.Models.ActivateLicenseRequest request)
            {
                // Posts an ActivateLicenseRequest to the license activation path and reads back a
                // LicenseActivationResult. The Authorization header is set here as in the other
                // non-login methods.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/license/activate""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.ActivateLicenseRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """ActivateLicenseAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/license/activate""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // Both type arguments are LicenseActivationResult, and the send follows
                // settings.Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.LicenseActivationResult, global::SyviRa.Admin.Models.LicenseActivationResult>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LoginResponse>> LoginAsync(global::SyviRa.Admin.Models.LoginRequest request)
            {
                // No Authorization header is set in this method, unlike every other method here.
                // The request carries only its serialized body plus whatever
                // AddConfiguredRequestOptions applies. The response is read as the generic
                // response type parameterized with LoginResponse.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/auth/login""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.LoginRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                // The method name and path template are still recorded even though no header step
                // comes before them.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """LoginAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/auth/login""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // The response type is generic over LoginResponse, and this call follows
                // settings.Buffered.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LoginResponse>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.LoginResponse>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>> RegisterUserAsync(global::SyviRa.Admin.Models.RegisterRequest request)
            {
                // Registration of a user does set the Authorization header, unlike LoginAsync. Its
                // response is read as the generic response type over UserDto.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/auth/register""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.RegisterRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """RegisterUserAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/auth/register""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // Both type arguments are the generic response type over UserDto, and buffering
                // follows settings.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.UserDto>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> CreateProjectAsync(global::SyviRa.Admin.Models.CreateProjectRequest request)
            {
                // Posts the create request to the fixed projects path with no route parameters, so
                // no path expansion is needed. The result is the generic response type over
                // ProjectDto.
                var settings = _settings;
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, """/api/projects""", settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.CreateProjectRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """CreateProjectAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/projects""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { request });
                }
                
                // The same ProjectDto response type is returned by the publish and unpublish calls
                // below.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> PublishProjectAsync(System.Guid id, global::SyviRa.Admin.Models.PublishProjectRequest request)
            {
                // Unlike the fixed-path methods, this one has to expand {id} into the path before
                // the request can be created. The result is held in the path local and only then
                // passed to BuildRelativeUri.
                var settings = _settings;
                string path;
                // The branch depends on whether settings use the default URL parameter formatting.
                // Each branch hands BuildRequestPath the template,
                // settings.AllowUnmatchedRouteParameters and the character range of {id}.
                if(!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings)) {
                    ((int Start, int End) Range, string Formatted) urlReplacement = ((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(settings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)));
                    
                    // With custom formatting, the id is first formatted by FormatUrlParameter,
                    // which receives an empty attribute provider and the Guid type. The single
                    // range-and-text pair is then passed as a one-element span built by reference
                    // from the local.
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/publish", settings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<((int Start, int End) Range, string Formatted)>(in urlReplacement));
                } else {
                    // Default formatting passes the raw Guid to the generic overload with the same
                    // range. (14, 18) covers exactly {id}: '/api/projects/' is 14 characters, so
                    // '{' sits at index 14 and '}' at 17, ending before 18. The pair must match
                    // where {id} sits in the template string.
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{id}/publish", settings.AllowUnmatchedRouteParameters, (14, 18), id, null);
                }
                
                // The URI is built from the expanded path, not the template. The request argument
                // becomes the body, while id travels only in the path.
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, path, settings.UrlResolution)) { Content = global::Refit.GeneratedRequestRunner.CreateBodyContent<global::SyviRa.Admin.Models.PublishProjectRequest>(settings, request, global::Refit.BodySerializationMethod.Default, !settings.Buffered) };
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """PublishProjectAsync""");
                // The template, with {id} still in it, is recorded rather than the expanded path,
                // so requests for different ids carry the same value here.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/projects/{id}/publish""");
                if (settings.CaptureMethodArguments)
                {
                    // Arguments are captured in parameter order: id first, then the body.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, request });
                }
                
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    settings.Buffered,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>> UnpublishProjectAsync(System.Guid id)
            {
                // Same path expansion as publishing, with the same range (14, 18), but the request
                // has no body parameter.
                var settings = _settings;
                string path;
                if(!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings)) {
                    ((int Start, int End) Range, string Formatted) urlReplacement = ((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(settings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)));
                    
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/unpublish", settings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<((int Start, int End) Range, string Formatted)>(in urlReplacement));
                } else {
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{id}/unpublish", settings.AllowUnmatchedRouteParameters, (14, 18), id, null);
                }
                
                // No Content is set, so this POST carries only the expanded path with the id.
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, path, settings.UrlResolution));
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """UnpublishProjectAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/projects/{id}/unpublish""");
                if (settings.CaptureMethodArguments)
                {
                    // Only the id is captured, because it is the method's one argument.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id });
                }
                
                // The buffering argument is the literal false, where the body-carrying JSON
                // methods pass settings.Buffered, so this send does not follow that setting.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::SyviRa.Admin.Models.ProjectDto>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    false,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>> UploadProjectIconAsync(System.Guid id, global::Refit.StreamPart file)
            {
                // Uploads a single stream as multipart form data to the project icon path. The
                // range (14, 18) is the same as for publishing because '/api/projects/' has the
                // same 14-character prefix.
                var settings = _settings;
                string path;
                if(!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings)) {
                    ((int Start, int End) Range, string Formatted) urlReplacement = ((14, 18), global::Refit.GeneratedRequestRunner.FormatUrlParameter(settings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)));
                    
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/projects/{id}/icon", settings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<((int Start, int End) Range, string Formatted)>(in urlReplacement));
                } else {
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/projects/{id}/icon", settings.AllowUnmatchedRouteParameters, (14, 18), id, null);
                }
                
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, path, settings.UrlResolution));
                // The multipart boundary is a fixed string passed to the constructor, so every
                // upload from this method uses the same boundary.
                var multipartContent = new global::System.Net.Http.MultipartFormDataContent("----MyGreatBoundary");
                // With a null file, the multipart content is still created and sent, just with no
                // parts added.
                if (file != null)
                {
                    // The part name falls back to "file" only when Name is null, because ?? leaves
                    // an empty Name as it is. The file name falls back when FileName is null or
                    // empty. For example, Name "" and FileName "" give part name "" and file name
                    // "file".
                    multipartContent.Add(file.ToContent(), file.Name ?? "file", string.IsNullOrEmpty(file.FileName) ? "file" : file.FileName);
                }
                // The content is attached after any part has been added, and before the header and
                // options steps that follow.
                requestMessage.Content = multipartContent;
                
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """UploadProjectIconAsync""");
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/projects/{id}/icon""");
                if (settings.CaptureMethodArguments)
                {
                    // When capture is enabled, the StreamPart object itself is stored in the
                    // array, not the content made from it.
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, file });
                }
                
                // The buffering argument is the literal false, as in the other upload and in the
                // unpublish call. The response is read as the generic response type over string.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    false,
                    global::System.Threading.CancellationToken.None
                );
                
            }

            /// <inheritdoc />
            public global::System.Threading.Tasks.Task<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>> UploadWorkspaceIconAsync(System.Guid id, global::Refit.StreamPart file)
            {
                // Same upload steps as the project icon, but the id goes into
                // /api/groups/{id}/icon. The range shifts to (12, 16) because '/api/groups/' is 12
                // characters long, so '{' sits at index 12 and '}' at 15.
                var settings = _settings;
                string path;
                if(!global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(settings)) {
                    ((int Start, int End) Range, string Formatted) urlReplacement = ((12, 16), global::Refit.GeneratedRequestRunner.FormatUrlParameter(settings, id, GeneratedParameterAttributeProvider.Empty, typeof(global::System.Guid)));
                    
                    // Custom formatting builds the one-element span from the formatted id and the
                    // (12, 16) range.
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath("/api/groups/{id}/icon", settings.AllowUnmatchedRouteParameters, new global::System.ReadOnlySpan<((int Start, int End) Range, string Formatted)>(in urlReplacement));
                } else {
                    // The default path passes the raw Guid with the same (12, 16) range. Editing
                    // the template would require moving this pair and the one above together.
                    path = global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>("/api/groups/{id}/icon", settings.AllowUnmatchedRouteParameters, (12, 16), id, null);
                }
                
                var requestMessage = new global::System.Net.Http.HttpRequestMessage(global::System.Net.Http.HttpMethod.Post, global::Refit.GeneratedRequestRunner.BuildRelativeUri(Client, path, settings.UrlResolution));
                // The same fixed boundary string is used here as in the project icon upload.
                var multipartContent = new global::System.Net.Http.MultipartFormDataContent("----MyGreatBoundary");
                if (file != null)
                {
                    // The name fallbacks are the same as in the project icon upload: "file"
                    // replaces a null Name, and replaces a null or empty FileName.
                    multipartContent.Add(file.ToContent(), file.Name ?? "file", string.IsNullOrEmpty(file.FileName) ? "file" : file.FileName);
                }
                requestMessage.Content = multipartContent;
                
                global::Refit.GeneratedRequestRunner.SetHeader(requestMessage, "Authorization", "Bearer", settings.ValidateHeaders);
                global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(requestMessage, settings, typeof(global::SyviRa.Admin.Services.ISyviRaApi));
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodName, """UploadWorkspaceIconAsync""");
                // The recorded template is the groups path with {id} still unexpanded.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(requestMessage, global::Refit.HttpRequestMessageOptions.RelativePathTemplate, """/api/groups/{id}/icon""");
                if (settings.CaptureMethodArguments)
                {
                    global::Refit.GeneratedRequestRunner.AddRequestProperty<global::System.Object[]>(requestMessage, global::Refit.HttpRequestMessageOptions.MethodArguments, new object[] { id, file });
                }
                
                // Sent with the literal false for buffering and read as the generic response type
                // over string, matching the project icon upload.
                return global::Refit.GeneratedRequestRunner.SendAsync<global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>, global::SyviRa.Admin.Models.SyviRaApiResponse<global::System.String>>(
                    Client,
                    requestMessage,
                    settings,
                    false,
                    true,
                    false,
                    global::System.Threading.CancellationToken.None
                );
                
            }
        }
    }
}
