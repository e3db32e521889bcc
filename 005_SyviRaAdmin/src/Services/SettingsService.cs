/*
 * Stores AdminSettings as indented JSON in a fixed file under the local application data folder.
 * Loading falls back to default settings when the file is missing, cannot be read or deserializes
 * to null.
 */
using System.IO;
using System.Text.Json;

namespace SyviRa.Admin.Services;

public sealed class SettingsService : ISettingsService
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SyviRa",
        "settings.json");

    public async Task<AdminSettings> LoadAsync()
    {
        try
        {
            if (!File.Exists(SettingsPath))
            {
                return new AdminSettings();
            }

            var json = await File.ReadAllTextAsync(SettingsPath);
            return JsonSerializer.Deserialize<AdminSettings>(json) ?? new AdminSettings();
        }
        catch
        {
            // Any read or parse failure is swallowed and yields defaults.
            return new AdminSettings();
        }
    }

    public async Task SaveAsync(AdminSettings settings)
    {
        var directory = Path.GetDirectoryName(SettingsPath);
        // The folder is created on the first save. Write failures are not caught and reach the
        // caller.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory!);
        }

        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
        await File.WriteAllTextAsync(SettingsPath, json);
    }
}
