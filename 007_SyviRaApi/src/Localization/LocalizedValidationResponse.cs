/*
 * Replaces ASP.NET Core's automatic invalid-model-state response with one that translates the
 * validation problem's title and field messages into the request's language, leaving English and
 * other results unchanged.
 */
using Microsoft.AspNetCore.Mvc;

namespace SyviRa.Api.Localization;

public static class LocalizedValidationResponse
{
    public static IServiceCollection AddLocalizedValidationResponse(this IServiceCollection services)
    {
        return services.PostConfigure<ApiBehaviorOptions>(options =>
        {
            // The existing factory is captured first, so the new one still builds the default
            // response and only localizes it.
            var create = options.InvalidModelStateResponseFactory;
            options.InvalidModelStateResponseFactory = context =>
                Localize(create(context), RequestLanguage.From(context.HttpContext.Request));
        });
    }

    public static IActionResult Localize(IActionResult result, ApiLanguage language)
    {
        if (language != ApiLanguage.English &&
            result is ObjectResult { Value: ValidationProblemDetails problem })
        {
            problem.Title = ApiTexts.Translate(problem.Title, language);
            // The keys are copied to a list because entries are reassigned during the loop.
            foreach (var field in problem.Errors.Keys.ToList())
                problem.Errors[field] = problem.Errors[field]
                    .Select(message => ApiTexts.Translate(message, language)!)
                    .ToArray();
        }

        return result;
    }
}
