/*
 * Turns an invalid ModelState into a 400 response holding an ApiResponse with every field error
 * translated into the request's language, before the action runs; nothing happens after the
 * action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Filters;

/// <summary>
/// Filter that automatically validates the ModelState and returns friendly errors
/// </summary>
public class ValidationFilter : IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
    {
        if (!context.ModelState.IsValid)
        {
            // The language is read from the request only on the failure path.
            var language = RequestLanguage.From(context.HttpContext.Request);
            // Collect all validation errors
            var errors = context.ModelState
                .Where(x => x.Value?.Errors.Count > 0)
                .SelectMany(x => x.Value!.Errors.Select(e => $"{x.Key}: {ApiTexts.Translate(e.ErrorMessage, language)}"))
                .ToList();

            var response = new ApiResponse<object>
            {
                Success = false,
                Data = null,
                Message = ApiTexts.ValidationFailed.Format(language),
                Errors = errors
            };

            // Setting Result short-circuits the pipeline, so the action method is not invoked.
            context.Result = new BadRequestObjectResult(response);
        }
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
        // No operations after action execution
    }
}
