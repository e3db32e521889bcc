namespace SyviRa.Core.Support;

/// <summary>
/// The language the desktop programs show, saved by the Admin in %LocalAppData%\SyviRa\lang.pref
/// as "es" or "en". Anything other than "es", or no file, means English.
/// </summary>
public static class DesktopLanguage
{
    private static string PreferencePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyviRa", "lang.pref");

    public static string Current
    {
        get
        {
            try
            {
                return File.Exists(PreferencePath) && File.ReadAllText(PreferencePath).Trim() == "es" ? "es" : "en";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return "en";
            }
        }
    }

    public static string Text(string es, string en) => Current == "es" ? es : en;
}
