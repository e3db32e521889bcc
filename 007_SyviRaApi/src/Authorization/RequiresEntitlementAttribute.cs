using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Licensing;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Authorization;

/// <summary>
/// Marca un controlador o una acción que solo puede ejecutarse si la licencia activa lo permite.
/// Antes de la acción pregunta a <see cref="ILicenseGate.IsWorkAllowed"/>; si dice que no, responde 403.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public sealed class RequiresEntitlementAttribute : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var gate = context.HttpContext.RequestServices.GetRequiredService<ILicenseGate>();
        if (gate.IsWorkAllowed(out var reason)) return;

        var text = reason switch
        {
            "trial_expired" => ApiTexts.LicenseTrialExpired,
            "grace_expired" => ApiTexts.LicenseGraceExpired,
            "clock_tampered" => ApiTexts.LicenseClockTampered,
            _ => ApiTexts.LicenseBlocksWork
        };
        var message = text.Format(RequestLanguage.From(context.HttpContext.Request));
        context.Result = new ObjectResult(ApiResponse<object>.ErrorResult(message, reason is null ? null : [reason]))
        {
            StatusCode = StatusCodes.Status403Forbidden
        };
    }
}
