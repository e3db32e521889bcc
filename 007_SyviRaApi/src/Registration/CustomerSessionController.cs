/*
 * Returns the signed-in user's linked customer number, read from the JSON metadata stored on the
 * identity user. A missing or inactive user gets 401. Metadata that fails to parse, is not a JSON
 * object, or has neither key set to a non-blank string gets a 404 with customer_not_linked.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Identity;
using SyviRa.Infrastructure.Identity;

namespace SyviRa.Api.Registration;

[ApiController]
[Route("api/customer-session")]
[Authorize]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public sealed class CustomerSessionController(UserManager<ApplicationUser> users) : ControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var user = await users.GetUserAsync(User);
        if (user is null || !user.IsActive) return Unauthorized();
        try
        {
            // A null MetadataJson parses as an empty object, so it falls through to the 404 rather
            // than throwing.
            using var metadata = JsonDocument.Parse(user.MetadataJson ?? "{}");
            // customerNumber wins when both keys are present; for example {"customerNumber":" 42
            // "} returns "42".
            if (metadata.RootElement.ValueKind == JsonValueKind.Object &&
                (ReadNumber(metadata.RootElement, "customerNumber") ??
                 ReadNumber(metadata.RootElement, "internalUserNumber")) is { } customerNumber)
                return Ok(new { customer = true, details = new { customerNumber } });
        }
        catch (JsonException) { }
        return NotFound(new { customer = false, error = "customer_not_linked" });
    }
    /// <summary>
    /// Only non-blank JSON strings count; a numeric value such as 42 yields null.
    /// </summary>
    private static string? ReadNumber(JsonElement metadata, string propertyName) =>
        metadata.TryGetProperty(propertyName, out var element) &&
        element.ValueKind == JsonValueKind.String &&
        !string.IsNullOrWhiteSpace(element.GetString())
            ? element.GetString()!.Trim()
            : null;
}
