/*
 * Middleware that wraps the rest of the pipeline. It turns any exception escaping later components
 * into a camelCase JSON ApiResponse with Success false, an HTTP status chosen by exception type,
 * and a message in the caller's Accept-Language. UseGlobalExceptionHandler registers it, and it
 * only catches exceptions thrown by components added after that call.
 */
using System.Text.Json;
using SyviRa.Api.DTOs.Common;
using SyviRa.Api.Localization;

namespace SyviRa.Api.Middleware;

public class GlobalExceptionHandler
{
    private readonly RequestDelegate _next;
    private readonly ILogger<GlobalExceptionHandler> _logger;
    private readonly IWebHostEnvironment _environment;

    public GlobalExceptionHandler(RequestDelegate next, ILogger<GlobalExceptionHandler> logger, IWebHostEnvironment environment)
    {
        _next = next;
        _logger = logger;
        _environment = environment;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // The scope tags every log entry written downstream during this request with the trace
        // identifier.
        using (_logger.BeginScope(new Dictionary<string, object>
               {
                   ["RequestId"] = context.TraceIdentifier
               }))
        {
            try
            {
                await _next(context);
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(context, ex);
            }
        }
    }

    private async Task HandleExceptionAsync(HttpContext context, Exception exception)
    {
        var response = context.Response;
        response.ContentType = "application/json";

        var language = RequestLanguage.From(context.Request);
        // The generic failure text stays as the message for unmapped exceptions outside
        // Development.
        var apiResponse = new ApiResponse<object>
        {
            Success = false,
            Data = null,
            Message = ApiTexts.RequestFailed.Format(language)
        };

        switch (exception)
        {
            // Each case sets both the status and a fixed localized message, for example
            // KeyNotFoundException becomes 404 with ResourceNotFound.
            case UnauthorizedAccessException:
                response.StatusCode = StatusCodes.Status401Unauthorized;
                apiResponse.Message = ApiTexts.UnauthorizedAccess.Format(language);
                break;
            case KeyNotFoundException:
                response.StatusCode = StatusCodes.Status404NotFound;
                apiResponse.Message = ApiTexts.ResourceNotFound.Format(language);
                break;
            // These exception messages reach the caller, routed through ApiTexts.Translate.
            // ArgumentNullException derives from ArgumentException and also lands here as 400.
            case ArgumentException or InvalidOperationException:
                response.StatusCode = StatusCodes.Status400BadRequest;
                apiResponse.Message = ApiTexts.Translate(exception.Message, language);
                break;
            default:
                // Only exceptions outside the mapped types are logged, each with its trace
                // identifier.
                response.StatusCode = StatusCodes.Status500InternalServerError;

                _logger.LogError(exception, "Unhandled exception occurred (request {RequestId})", context.TraceIdentifier);

                // Only in Development does the response carry the raw exception message and its
                // stack trace in Errors.
                if (_environment.IsDevelopment())
                {
                    apiResponse.Message = ApiTexts.Translate(exception.Message, language);
                    apiResponse.Errors = new List<string> { exception.StackTrace ?? "No stack trace available" };
                }
                break;
        }

        var json = JsonSerializer.Serialize(apiResponse,
            new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

        await response.WriteAsync(json);
    }
}

public static class GlobalExceptionHandlerExtensions
{
    public static IApplicationBuilder UseGlobalExceptionHandler(this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<GlobalExceptionHandler>();
    }
}
