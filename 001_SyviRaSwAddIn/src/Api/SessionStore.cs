namespace SyviRa.SwAddIn.Api;

/// <summary>
/// Persists the login session (JWT token + active project) and the saved login
/// credentials the way a browser keeps a login across refreshes. Everything is
/// stored DPAPI-protected (current user only) so it stays plaintext off the disk.
/// Restored on load until the user signs out.
/// Deliberately minimal: no general secrets store.
/// </summary>
internal sealed class SessionStore
{
    /// <summary>
    /// Protect and Unprotect must use the same entropy. Changing this string makes existing session
    /// files unreadable, so Load drops into its catch and the user is signed out.
    /// </summary>
    private static readonly byte[] Entropy = System.Text.Encoding.UTF8.GetBytes("SyviRa.SwAddIn.v1");

    private static string? FilePath
    {
        get
        {
            var dir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyviRa");
            // Reading FilePath creates the folder, so the first write does not fail.
            System.IO.Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, "session.dat");
        }
    }

    public string? Token { get; private set; }
    public Guid? ActiveProjectId { get; private set; }
    public string BaseUrl { get; private set; } = "http://localhost:5140";

    /// <summary>Remembered login email.</summary>
    public string? Email { get; private set; }

    /// <summary>Remembered login password.</summary>
    public string? SavedPassword { get; private set; }

    public void Load()
    {
        try
        {
            if (FilePath is null || !System.IO.File.Exists(FilePath)) return;
            var protectedBytes = System.IO.File.ReadAllBytes(FilePath);
            var bytes = System.Security.Cryptography.ProtectedData.Unprotect(
                protectedBytes, Entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            var snap = System.Text.Json.JsonSerializer.Deserialize<Snapshot>(
                System.Text.Encoding.UTF8.GetString(bytes));
            if (snap is null) return;
            Token = snap.Token;
            ActiveProjectId = snap.ActiveProjectId;
            // A blank stored address keeps the current value, which is the default on first load.
            BaseUrl = string.IsNullOrWhiteSpace(snap.BaseUrl) ? BaseUrl : snap.BaseUrl;
            Email = snap.Email;
            SavedPassword = snap.Password;
        }
        catch
        {
            // Any failure, such as a corrupt file, bad JSON, or a file protected for another
            // Windows user, leaves the user signed out. BaseUrl keeps its current value.
            Token = null;
            ActiveProjectId = null;
            Email = null;
            SavedPassword = null;
        }
    }

    public void Save(string? token, Guid? projectId, string baseUrl)
    {
        Token = token;
        ActiveProjectId = projectId;
        BaseUrl = baseUrl;
        Persist();
    }

    /// <summary>Saves login credentials, preserving the current token.</summary>
    public void SaveCredentials(string? email, string? password)
    {
        Email = email;
        SavedPassword = password;
        Persist();
    }

    /// <summary>
    /// Writes all five fields, so Save keeps the remembered credentials and SaveCredentials keeps
    /// the token.
    /// </summary>
    private void Persist()
    {
        var json = System.Text.Json.JsonSerializer.Serialize(
            new Snapshot(Token, ActiveProjectId, BaseUrl, Email, SavedPassword));
        var protectedBytes = System.Security.Cryptography.ProtectedData.Protect(
            System.Text.Encoding.UTF8.GetBytes(json), Entropy,
            System.Security.Cryptography.DataProtectionScope.CurrentUser);
        System.IO.File.WriteAllBytes(FilePath!, protectedBytes);
    }

    public void Clear()
    {
        Token = null;
        ActiveProjectId = null;
        Email = null;
        SavedPassword = null;
        // BaseUrl stays in memory after sign-out.
        if (FilePath is not null && System.IO.File.Exists(FilePath)) System.IO.File.Delete(FilePath);
    }

    /// <summary>
    /// Email and Password default to null, so a file written without them still loads.
    /// </summary>
    private record Snapshot(string? Token, Guid? ActiveProjectId, string BaseUrl,
        string? Email = null, string? Password = null);
}
