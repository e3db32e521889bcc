/*
 * Maps a request's Accept-Language header to an API language. Only the highest-quality concrete
 * tag counts, and only English or Spanish tags, with or without a region, are recognised. A null
 * request, an unparsable header or any other tag gives Unspecified.
 */
using Microsoft.Net.Http.Headers;

namespace SyviRa.Api.Localization;

public static class RequestLanguage
{
    public static ApiLanguage From(HttpRequest? request)
    {
        if (request is null ||
            !StringWithQualityHeaderValue.TryParseList(request.Headers.AcceptLanguage, out var languages))
        {
            return ApiLanguage.Unspecified;
        }

        // Wildcards and q=0 entries are dropped, and a missing quality counts as 1. The stable
        // sort keeps header order on ties, so "fr;q=0.9, es" picks es.
        var selected = languages
            .Where(value => value.Value.HasValue && value.Value.Value != "*" && (value.Quality ?? 1) > 0)
            .OrderByDescending(value => value.Quality ?? 1)
            .Select(value => value.Value!.Value)
            .FirstOrDefault();

        if (selected is null)
        {
            return ApiLanguage.Unspecified;
        }

        if (Is(selected, "es"))
        {
            return ApiLanguage.Spanish;
        }

        // Only the top tag is checked, so "fr, en;q=0.5" gives Unspecified rather than English.
        return Is(selected, "en") ? ApiLanguage.English : ApiLanguage.Unspecified;
    }

    private static bool Is(string tag, string language) =>
        tag.Equals(language, StringComparison.OrdinalIgnoreCase) ||
        tag.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase);
}
