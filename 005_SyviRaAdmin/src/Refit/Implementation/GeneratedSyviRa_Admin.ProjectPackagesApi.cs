/*
 * Implements the two calls of the project-packages admin API on top of Refit's request runner. One
 * fetches a project's package with a GET, and the other uploads a package as multipart form data
 * with a POST. Both build the relative URI from the client and the shared _settings, then attach
 * any content and the Authorization header. They then add the configured options and the
 * descriptive request properties, and pass the request to SendAsync without a cancellation token.
 * Export returns the raw HTTP response, while import has the runner read the reply into a response
 * wrapper around a ProjectDto.
 */
#pragma warning disable
namespace Refit.Implementation;
using global::System;
using global::System.Net;
using global::System.Net.Http;
using global::System.Net.Http.Headers;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Diagnostics;
using global::System.Linq;
using global::System.Text;
using global::System.Text.Json;
using global::System.Text.RegularExpressions;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::RefitInternalGenerated;

internal static partial class GeneratedSyviRa_Admin
{
    private sealed partial class SyviRaAdminServicesIProjectPackagesApi
        : global::SyviRa.Admin.Services.IProjectPackagesApi
    {
        /// <summary>
        /// Puts id into the route, sends a GET and returns the raw response message, so the caller
        /// reads the package body and status itself. Because CancellationToken.None is passed, the
        /// call cannot be cancelled.
        /// </summary>
        public Task<HttpResponseMessage> ExportProjectPackageAsync(global::System.Guid id)
        {
            var __settings = _settings;
            var __reqMeth = global::System.Net.Http.HttpMethod.Get;
            var __client = Client;
            global::System.Net.Http.HttpRequestMessage __req;
            // Picks one of two ways to build the path; both fill the same template and differ only
            // in how id is turned into text.
            var __rb = global::Refit.GeneratedRequestRunner.UsesDefaultUrlParameterFormatting(__settings);
            string __urlTemplate;
            if (__rb)
            {
                // (14, 18) is the span of "{id}" in the template: "/api/projects/" is 14
                // characters long and the 4-character placeholder ends at 18. With default
                // formatting, the Guid is passed unchanged.
                __urlTemplate = global::Refit.GeneratedRequestRunner.BuildRequestPath<global::System.Guid>(
                    "/api/projects/{id}/package",
                    __settings.AllowUnmatchedRouteParameters,
                    (14, 18),
                    id,
                    null
                );
            }
            else
            {
                // With custom formatting, id is first turned into a string by the settings' URL
                // parameter formatter, with no attribute information, and paired with the same
                // (14, 18) span.
                var __param = (
                    (14, 18),
                    global::Refit.GeneratedRequestRunner.FormatUrlParameter(
                        __settings,
                        id,
                        global::Refit.GeneratedParameterAttributeProvider.Empty,
                        typeof(global::System.Guid)
                    )
                );
                __urlTemplate = global::Refit.GeneratedRequestRunner.BuildRequestPath(
                    "/api/projects/{id}/package",
                    __settings.AllowUnmatchedRouteParameters,
                    new global::System.ReadOnlySpan<((int, int), string)>(in __param)
                );
            }
            // Resolves the filled path against the client as the settings' UrlResolution directs.
            __req = new global::System.Net.Http.HttpRequestMessage(
                __reqMeth,
                global::Refit.GeneratedRequestRunner.BuildRelativeUri(
                    __client,
                    __urlTemplate,
                    __settings.UrlResolution
                )
            );
            // Sets the Authorization header to the fixed value "Bearer"; whether it is checked
            // depends on ValidateHeaders.
            global::Refit.GeneratedRequestRunner.SetHeader(
                __req,
                "Authorization",
                "Bearer",
                __settings.ValidateHeaders
            );
            global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(
                __req,
                __settings,
                typeof(global::SyviRa.Admin.Services.IProjectPackagesApi)
            );
            // Tags the request with the method name and the unfilled path template, so later
            // handlers can tell which call produced it.
            global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(
                __req,
                global::Refit.HttpRequestMessageOptions.MethodName,
                nameof(ExportProjectPackageAsync)
            );
            global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(
                __req,
                global::Refit.HttpRequestMessageOptions.RelativePathTemplate,
                "/api/projects/{id}/package"
            );
            // Attaches the argument array only when the settings ask for it, so by default no
            // argument values travel with the request.
            if (__settings.CaptureMethodArguments)
            {
                global::Refit.GeneratedRequestRunner.AddRequestProperty<object?[]?>(
                    __req,
                    global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object?[] { id }
                );
            }
            return global::Refit.GeneratedRequestRunner.SendAsync<
                global::System.Net.Http.HttpResponseMessage,
                global::System.Net.Http.HttpResponseMessage
            >(Client, __req, __settings, false, false, false, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Uploads a package with optional group and code fields and returns the decoded API
        /// response wrapping the resulting project.
        /// </summary>
        public Task<global::SyviRa.Admin.Models.SyviRaApiResponse<
            global::SyviRa.Admin.Models.ProjectDto>
        > ImportProjectPackageAsync(
            global::Refit.StreamPart? file,
            string? groupId,
            string? code
        )
        {
            var __settings = _settings;
            global::System.Net.Http.HttpRequestMessage __req;
            var __client = Client;
            // The path has no placeholders, so it goes straight to BuildRelativeUri with no
            // formatting step.
            __req = new global::System.Net.Http.HttpRequestMessage(
                global::System.Net.Http.HttpMethod.Post,
                global::Refit.GeneratedRequestRunner.BuildRelativeUri(
                    __client,
                    "/api/projects/import-package",
                    __settings.UrlResolution
                )
            );
            // Uses a fixed boundary string, so every import body separates its parts with the same
            // marker.
            var __cont = new global::System.Net.Http.MultipartFormDataContent(
                "----MyGreatBoundary"
            );
            // A null argument leaves its part out of the form entirely, so the server sees the
            // field missing rather than empty; an empty string for groupId or code is still sent.
            if (file is not null)
            {
                // The form field name falls back to "file" when Name is null, and the file name
                // falls back to "file" when FileName is null or empty.
                __cont.Add(
                    file!.ToContent(),
                    file.Name ?? "file",
                    string.IsNullOrEmpty(file.FileName) ? "file" : file.FileName!
                );
            }
            if (groupId is not null)
            {
                __cont.Add(
                    new global::System.Net.Http.StringContent(groupId!),
                    "groupId"
                );
            }
            if (code is not null)
            {
                __cont.Add(
                    new global::System.Net.Http.StringContent(code!),
                    "code"
                );
            }
            __req.Content = __cont;
            global::Refit.GeneratedRequestRunner.SetHeader(
                __req,
                "Authorization",
                "Bearer",
                __settings.ValidateHeaders
            );
            global::Refit.GeneratedRequestRunner.AddConfiguredRequestOptions(
                __req,
                __settings,
                typeof(global::SyviRa.Admin.Services.IProjectPackagesApi)
            );
            global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(
                __req,
                global::Refit.HttpRequestMessageOptions.MethodName,
                nameof(ImportProjectPackageAsync)
            );
            global::Refit.GeneratedRequestRunner.AddRequestProperty<string>(
                __req,
                global::Refit.HttpRequestMessageOptions.RelativePathTemplate,
                "/api/projects/import-package"
            );
            if (__settings.CaptureMethodArguments)
            {
                // Records all three arguments in declaration order, nulls included.
                global::Refit.GeneratedRequestRunner.AddRequestProperty<object?[]?>(
                    __req,
                    global::Refit.HttpRequestMessageOptions.MethodArguments,
                    new object?[] { file, groupId, code }
                );
            }
            // Uses the same send path as export, but names the response wrapper as both result and
            // body type, so the runner reads the reply into it.
            return global::Refit.GeneratedRequestRunner.SendAsync<
                global::SyviRa.Admin.Models.SyviRaApiResponse<
                    global::SyviRa.Admin.Models.ProjectDto
                >,
                global::SyviRa.Admin.Models.SyviRaApiResponse<
                    global::SyviRa.Admin.Models.ProjectDto
                >
            >(Client, __req, __settings, false, true, false, System.Threading.CancellationToken.None);
        }
    }
}
