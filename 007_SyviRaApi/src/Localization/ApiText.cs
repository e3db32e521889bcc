/*
 * Holds one message in English and Spanish plus the language it was first written in. It resolves
 * an unspecified language to that source and can fill placeholders.
 */
namespace SyviRa.Api.Localization;

/// <summary>Bilingual API text. Original language is retained for unknown callers.</summary>
public sealed class ApiText
{
    internal ApiText(string english, string spanish, ApiLanguage source)
    {
        English = english;
        Spanish = spanish;
        Source = source;
    }

    public string English { get; }
    public string Spanish { get; }
    public ApiLanguage Source { get; }

    public string Template(ApiLanguage language) => (language == ApiLanguage.Unspecified ? Source : language)
        switch
        {
            ApiLanguage.Spanish => Spanish,
            _ => English
        };

    /// <summary>
    /// With no args the template is returned untouched, so literal braces in it cause no
    /// FormatException.
    /// </summary>
    public string Format(ApiLanguage language, params object?[] args) =>
        args.Length == 0
            ? Template(language)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Template(language), args);

    public string Original(params object?[] args) => Format(ApiLanguage.Unspecified, args);
    public override string ToString() => Template(ApiLanguage.Unspecified);
}
