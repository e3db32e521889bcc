/*
 * Holds the server address and credentials for publishing a portal to a remote server, plus the
 * small records describing remote projects, tables and SQL sources. TryParseServer reduces a URL
 * to a bare http or https origin ending in "/". From builds the record from AdminSettings,
 * decrypting the stored password for the current Windows user, and returns null whenever the URL,
 * email or password is missing, malformed or cannot be decrypted.
 */
using System.Security.Cryptography;
using System.Text;

namespace SyviRa.Admin.Services;

/// <summary>An explicit portal target. A local workspace exists independently of, and is never replaced by, this setting.</summary>
public sealed record RemoteServerSettings(Uri Server, string Email, string Password)
{
    public static bool TryParseServer(string? url, out Uri? server)
    {
        server = null;
        if (string.IsNullOrWhiteSpace(url)) return false;
        // Trimming spaces and trailing slashes before adding one "/" collapses any run of trailing
        // slashes into one.
        if (!Uri.TryCreate(url.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var uri)) return false;
        // A path segment, embedded user info, query or fragment makes the URL invalid, so only the
        // bare origin is accepted.
        if (uri.Scheme is not ("https" or "http") || uri.AbsolutePath != "/" ||
            uri.UserInfo.Length > 0 || uri.Query.Length > 0 || uri.Fragment.Length > 0) return false;
        server = uri;
        return true;
    }

    public static RemoteServerSettings? From(AdminSettings settings)
    {
        if (!TryParseServer(settings.PortalDeploymentUrl, out var server)) return null;
        var email = settings.PortalDeploymentEmail?.Trim() ?? string.Empty;
        if (email.Length == 0 || string.IsNullOrEmpty(settings.PortalDeploymentPasswordProtected)) return null;
        try
        {
            // The password is stored as base64 of DPAPI data protected for the current user with
            // no extra entropy, so it only decrypts under the same Windows account.
            var password = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(settings.PortalDeploymentPasswordProtected), null, DataProtectionScope.CurrentUser));
            // A password that decrypts to an empty string counts as not configured.
            return password.Length == 0 ? null : new RemoteServerSettings(server!, email, password);
        }
        catch (CryptographicException) { return null; }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// The port is shown only when it is not the default for the scheme: port 8443 gives
    /// "host:8443", while https on 443 gives "host".
    /// </summary>
    public string PublicationDomain => Server.IsDefaultPort ? Server.Host : $"{Server.Host}:{Server.Port}";
    /// <summary>
    /// A non-blank local customer wins over the workspace name; either way the value is trimmed.
    /// </summary>
    public static string PublicationCustomer(string? localCustomer, string workspaceName) => string.IsNullOrWhiteSpace(localCustomer) ? workspaceName.Trim() : localCustomer.Trim();
}

public sealed record RemoteProject(Guid Id, string Code, int Status);
public sealed record RemoteTable(int Id, string Name, string? Description, string? DataJson, string? Json);
public sealed record RemoteSqlSource(bool Linked, string? Server, string? Database, string Schema, string Table);
