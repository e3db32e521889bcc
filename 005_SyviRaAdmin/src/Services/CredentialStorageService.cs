/*
 * Persists a remembered username and password to a per-user file under local application data,
 * encrypted with Windows DPAPI for the current user. Saving without RememberMe deletes the file
 * instead. Any failure while loading, such as a decryption error, corrupt bytes or bad JSON, also
 * deletes the file and returns empty values, so a broken file is gone after one load attempt.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SyviRa.Admin.Services;

public sealed class CredentialStorageService : ICredentialStorageService
{
    private static readonly string CredentialsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SyviRa",
        "credentials.dat");

    /// <summary>Fixed entropy for DPAPI (not a secret; ties encryption to this app).</summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SyviRa-Admin-v1");

    private sealed class CredentialData
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool RememberMe { get; set; }
    }

    public async Task SaveCredentialsAsync(string username, string password, bool rememberMe)
    {
        if (!rememberMe)
        {
            await ClearCredentialsAsync();
            return;
        }

        var dir = Path.GetDirectoryName(CredentialsPath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        var data = new CredentialData { Username = username, Password = password, RememberMe = rememberMe };
        var json = JsonSerializer.Serialize(data);
        // The same entropy must be passed to Unprotect when loading, and CurrentUser scope means a
        // different Windows account cannot decrypt the file.
        var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), Entropy, DataProtectionScope.CurrentUser);

        await File.WriteAllBytesAsync(CredentialsPath, encrypted);
    }

    public async Task<(string? username, string? password, bool rememberMe)> LoadCredentialsAsync()
    {
        try
        {
            if (!File.Exists(CredentialsPath))
                return (null, null, false);

            var encrypted = await File.ReadAllBytesAsync(CredentialsPath);
            var decrypted = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            var json = Encoding.UTF8.GetString(decrypted);
            var data = JsonSerializer.Deserialize<CredentialData>(json);

            // A file whose JSON is the literal null deserializes to null data, which yields empty
            // values rather than an exception.
            return (data?.Username, data?.Password, data?.RememberMe ?? false);
        }
        catch
        {
            await ClearCredentialsAsync();
            return (null, null, false);
        }
    }

    public async Task ClearCredentialsAsync()
    {
        if (File.Exists(CredentialsPath))
        {
            // The delete runs on the thread pool so callers can await it.
            await Task.Run(() => File.Delete(CredentialsPath));
        }
    }
}
