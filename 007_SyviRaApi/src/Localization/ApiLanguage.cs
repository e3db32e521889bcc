namespace SyviRa.Api.Localization;

/// <summary>
/// Language of the texts returned by the API.
/// </summary>
public enum ApiLanguage
{
    /// <summary>
    /// Zero means no language was chosen, which is also the default value of the enum.
    /// </summary>
    Unspecified = 0,
    Spanish = 1,
    English = 2
}
