using System.Linq;
using System.Reflection;

namespace SyviRa.Api.Licensing;

/// <summary>
/// Resolves the Ed25519 public key the activation handler verifies against. The
/// key is normally baked into the binary as an <see cref="AssemblyMetadataAttribute" /> stamped at
/// build time (<c>-p:LicensingPublicKey</c>), so an official build needs no
/// configuration and the key cannot be swapped by editing a file on disk. When no key is embedded,
/// the configured <c>LicensingPublicKey</c> value is used instead.
/// </summary>
public static class EmbeddedLicensingKey
{
    /// <summary>Base64 Ed25519 public key baked in at build time, or empty when not embedded.</summary>
    public static string PublicKeyBase64 { get; } =
        typeof(EmbeddedLicensingKey).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "LicensingPublicKey")?.Value ?? string.Empty;

    /// <summary>True when a public key was stamped into the assembly at build time.</summary>
    public static bool IsEmbedded => !string.IsNullOrWhiteSpace(PublicKeyBase64);

    /// <summary>
    /// The key to verify signatures against: the embedded assembly key when one was stamped,
    /// otherwise the configured value (empty when neither). The embedded key always wins, so it
    /// cannot be swapped by editing <c>appsettings.*.json</c>.
    /// </summary>
    public static string Resolve(string? fromConfiguration)
        => IsEmbedded ? PublicKeyBase64 : fromConfiguration ?? string.Empty;
}
