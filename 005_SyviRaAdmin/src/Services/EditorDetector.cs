/*
 * Finds which known code editors are installed by probing a fixed table of candidate executable
 * paths and returns one entry per editor found, carrying its display name, executable path and
 * icon. Detect walks the table in its declared order, so results come back in that same order;
 * per-user install paths are built from the local application data folder, and the rest are fixed
 * Program Files or Windows paths.
 */
using System.IO;
using MahApps.Metro.IconPacks;

namespace SyviRa.Admin.Services;

/// <summary>Detects which code editors are installed on the machine.</summary>
public static class EditorDetector
{
    public static IReadOnlyList<EditorInfo> Detect()
    {
        var found = new List<EditorInfo>();
        // Editors with no existing candidate are left out, so the list is empty when nothing
        // matches, never null.
        foreach (var (name, icon, candidates) in KnownEditors)
        {
            // The first candidate that exists wins, so per-user installs listed first take
            // priority over machine-wide ones for the same editor.
            var exe = candidates.FirstOrDefault(File.Exists);
            if (exe != null)
                found.Add(new EditorInfo(name, exe, icon));
        }
        // Nothing is cached: each call checks the disk again.
        return found;
    }

    /// <summary>
    /// Static initializers run in textual order, so this field must stay above KnownEditors; moved
    /// below it, the Path.Combine calls would receive null and fail.
    /// </summary>
    private static readonly string LocalAppData   = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    // Ordered by preference: VS Code → Cursor → VS → Notepad++ → Sublime → WebStorm → Notepad
    private static readonly (string Name, PackIconMaterialKind Icon, string[] Paths)[] KnownEditors =
    [
        ("Visual Studio Code",
         PackIconMaterialKind.Microsoft,
         [
             Path.Combine(LocalAppData, @"Programs\Microsoft VS Code\Code.exe"),
             @"C:\Program Files\Microsoft VS Code\Code.exe",
         ]),

        ("Cursor",
         PackIconMaterialKind.CodeTags,
         [
             Path.Combine(LocalAppData, @"Programs\cursor\Cursor.exe"),
             Path.Combine(LocalAppData, @"Programs\Cursor\Cursor.exe"),
         ]),

        ("Visual Studio 2022",
         PackIconMaterialKind.MonitorScreenshot,
         [
             @"C:\Program Files\Microsoft Visual Studio\2022\Community\Common7\IDE\devenv.exe",
             @"C:\Program Files\Microsoft Visual Studio\2022\Professional\Common7\IDE\devenv.exe",
             @"C:\Program Files\Microsoft Visual Studio\2022\Enterprise\Common7\IDE\devenv.exe",
         ]),

        ("Notepad++",
         PackIconMaterialKind.NoteText,
         [
             @"C:\Program Files\Notepad++\notepad++.exe",
             @"C:\Program Files (x86)\Notepad++\notepad++.exe",
         ]),

        ("Sublime Text",
         PackIconMaterialKind.TextBoxMultiple,
         [
             @"C:\Program Files\Sublime Text\sublime_text.exe",
             @"C:\Program Files (x86)\Sublime Text 3\sublime_text.exe",
             @"C:\Program Files\Sublime Text 3\sublime_text.exe",
         ]),

        ("WebStorm",
         PackIconMaterialKind.LanguageTypescript,
         [
             Path.Combine(LocalAppData, @"JetBrains\Toolbox\apps\WebStorm\ch-0\bin\webstorm64.exe"),
             Path.Combine(LocalAppData, @"Programs\JetBrains WebStorm\bin\webstorm64.exe"),
         ]),

        ("Bloc de notas",
         PackIconMaterialKind.NotebookOutline,
         [
             @"C:\Windows\System32\notepad.exe",
         ]),
    ];
}
