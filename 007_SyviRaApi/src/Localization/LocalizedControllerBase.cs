using Microsoft.AspNetCore.Mvc;
using ControllerBase = Microsoft.AspNetCore.Mvc.ControllerBase;

namespace SyviRa.Api.Localization;

public abstract class LocalizedControllerBase : ControllerBase
{
    /// <summary>
    /// Resolved on each access from the current request; a missing HttpContext is passed on as
    /// null.
    /// </summary>
    protected ApiLanguage Language => RequestLanguage.From(HttpContext?.Request);

    protected string Text(ApiText text, params object[] args)
        => text.Format(Language, args);

    /// <summary>
    /// Falls back to the original message when no translation is found, so callers never get null.
    /// </summary>
    protected string Translate(string message)
        => ApiTexts.Translate(message, Language) ?? message;

    /// <summary>
    /// The message of a validation key the controllers name; an unknown key is returned as it is.
    /// </summary>
    protected string Validation(string key) => key switch
    {
        "SelectTable" => Text(ApiTexts.SqlTableRequired),
        "SqlImportLimitRows" => Text(ApiTexts.SqlImportTooManyRows),
        "SqlImportLimitBytes" => Text(ApiTexts.SqlImportTooLarge),
        _ => key
    };
}
