/*
 * Declares a Refit client for package transfer: two authenticated GET endpoints export a group or
 * a project package by id, and a multipart POST uploads one.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SyviRa.Admin.Models;
using Refit;

namespace SyviRa.Admin.Services;

public interface IProjectPackagesApi
{
    /// <summary>
    /// Returns the raw HttpResponseMessage, so callers check the status and read the package body
    /// themselves.
    /// </summary>
    [Get("/api/groups/{id}/package")]
    [Headers("Authorization: Bearer")]
    Task<HttpResponseMessage> ExportWorkspacePackageAsync(Guid id);

    [Get("/api/projects/{id}/package")]
    [Headers("Authorization: Bearer")]
    Task<HttpResponseMessage> ExportProjectPackageAsync(Guid id);

    [Multipart]
    [Post("/api/projects/import-package")]
    [Headers("Authorization: Bearer")]
    Task<SyviRaApiResponse<ProjectDto>> ImportProjectPackageAsync(
        [AliasAs("file")] StreamPart file,
        [AliasAs("groupId")] string groupId,
        [AliasAs("code")] string code);
}
