/*
 * Lets admins read the portal deployment status, publish a new portal from an uploaded archive, or
 * restore it, all through the deployment service. Publish and restore both run through one wrapper
 * that logs success with the caller's name and turns expected failures into 400 or 500 responses
 * with localized messages.
 */
using SyviRa.Api.Localization;
using SyviRa.Api.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace SyviRa.Api.Controllers;

[ApiController]
[Route("api/portal-deployment")]
[Authorize(Roles = "Admin")]
public sealed class PortalDeploymentController(
    PortalDeploymentService deployment,
    ILogger<PortalDeploymentController> logger) : Localization.LocalizedControllerBase
{
    /// <summary>
    /// 100 MiB, which is 104,857,600 bytes, is the largest archive accepted.
    /// </summary>
    private const long MaxArchiveBytes = 100L * 1024 * 1024;

    [HttpGet]
    public async Task<IActionResult> Status(CancellationToken ct) =>
        Ok(await deployment.StatusAsync(ct));

    [HttpPost]
    [RequestSizeLimit(MaxArchiveBytes + 1024 * 1024)]
    [RequestFormLimits(MultipartBodyLengthLimit = MaxArchiveBytes)]
    public async Task<IActionResult> Publish(
        IFormFile file,
        CancellationToken ct) =>
        file.Length is 0 or > MaxArchiveBytes
            ? BadRequest(new { message = Text(ApiTexts.PortalZipRequired) })
            : await Execute(async () =>
            {
                // The upload stream stays open until PublishAsync has finished reading it.
                await using var input = file.OpenReadStream();
                await deployment.PublishAsync(input, ct);
            }, "publish");

    [HttpPost("restore")]
    public Task<IActionResult> Restore(CancellationToken ct) =>
        Execute(() => deployment.RestoreAsync(ct), "restore");

    /// <summary>
    /// Only InvalidDataException messages reach the client, translated; IO, permission and
    /// invalid-operation errors are logged and hidden behind a generic 500; any other exception
    /// propagates.
    /// </summary>
    private async Task<IActionResult> Execute(Func<Task> action, string operation)
    {
        try
        {
            await action();
            logger.LogInformation(
                "Portal {Operation} by {User}", operation, User.Identity?.Name);
            return Ok(new { message = Text(ApiTexts.PortalUpdated) });
        }
        catch (InvalidDataException exception)
        {
            return BadRequest(new { message = Translate(exception.Message) });
        }
        catch (Exception exception) when
            (exception is IOException or UnauthorizedAccessException
            or InvalidOperationException)
        {
            logger.LogError(exception, "Portal {Operation} failed", operation);
            return StatusCode(500,
                new { message = Text(ApiTexts.PortalUpdateFailed) });
        }
    }
}
