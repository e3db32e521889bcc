/*
 * Keeps the UI language as a static English or Spanish flag and loads the matching WPF string
 * dictionary into the application resources. Initialize takes the starting language from
 * DesktopLanguage.Current, while SetLanguage writes the choice to a preference file, swaps the
 * dictionary and then raises LanguageChanged. Both need Application.Current to exist.
 */
using System.IO;
using System.Windows;
using SyviRa.Core.Support;

namespace SyviRa.Admin.Services;

public static class LanguageService
{
    public static bool IsSpanish { get; private set; }
    public static event EventHandler? LanguageChanged;

    public static void SetLanguage(bool isSpanish)
    {
        IsSpanish = isSpanish;
        File.WriteAllText(PrefFilePath(), isSpanish ? "es" : "en");
        SwapDictionary(isSpanish ? EsUri : EnUri);
        LanguageChanged?.Invoke(null, EventArgs.Empty);
    }

    public static void Initialize()
    {
        // Any value other than "es" selects English.
        IsSpanish = LoadSavedLang() == "es";
        SwapDictionary(IsSpanish ? EsUri : EnUri);
    }

    static string LoadSavedLang() => DesktopLanguage.Current;

    static string PrefFilePath()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyviRa");
        // No-op when the folder already exists, so repeated saves are harmless.
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, "lang.pref");
    }

    /// <summary>
    /// Dispatcher.Invoke runs synchronously on the UI thread, so callers off that thread still see
    /// the swap finished before LanguageChanged is raised.
    /// </summary>
    static void SwapDictionary(Uri target) =>
        Application.Current.Dispatcher.Invoke(() =>
        {
            var merged = Application.Current.Resources.MergedDictionaries;
            // Only a dictionary loaded from one of the two language URIs is replaced; every other
            // merged dictionary is left untouched.
            var existing = merged.FirstOrDefault(d => d.Source == EnUri || d.Source == EsUri);
            if (existing is not null) merged.Remove(existing);
            merged.Add(new ResourceDictionary { Source = target });
        });

    static readonly Uri EnUri = new("pack://application:,,,/SyviRa.Admin;component/Resources/Strings.en.xaml");
    static readonly Uri EsUri = new("pack://application:,,,/SyviRa.Admin;component/Resources/Strings.es.xaml");
}
