using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SyviRa.Core.Configuration;

namespace SyviRa.Api.Controllers;

/// <summary>
/// Liveness for the clients' status lights (anonymous) and the storage paths the Admin client
/// compares its local bundles against. Both answer bare, without the ApiResponse envelope.
/// </summary>
[ApiController]
[Route("api/health")]
[Produces("application/json")]
public class HealthController : ControllerBase
{
    [HttpGet]
    [AllowAnonymous]
    public IActionResult Get() => Ok(new
    {
        Status = "Healthy",
        Timestamp = DateTime.UtcNow,
        Version = typeof(HealthController).Assembly.GetName().Version?.ToString() ?? "0.0.0",
        Service = "SyviRa.Api"
    });

    [HttpGet("storage-config")]
    [Authorize]
    public IActionResult GetStorageConfig([FromServices] IOptions<StorageOptions> storage) => Ok(new
    {
        WebPath = storage.Value.WebPath ?? string.Empty,
        storage.Value.RootPath
    });
}
