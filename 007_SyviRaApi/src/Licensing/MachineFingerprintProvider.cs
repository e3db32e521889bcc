/*
 * Feeds activation: the value is sent with the request and built into the signed token payload, so
 * a token verifies only where this hash matches.
 */
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;

namespace SyviRa.Api.Licensing;

/// <summary>Derives a stable, opaque hardware fingerprint (SHA-256 over the machine name, the MAC
/// addresses and the OS version).</summary>
public sealed class MachineFingerprintProvider : IMachineFingerprintProvider
{
    /// <inheritdoc />
    public string GetFingerprint()
    {
        // Empty addresses are dropped, and ordinal sorting makes the joined list independent of
        // adapter enumeration order.
        var macs = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType
                != NetworkInterfaceType.Loopback && n.NetworkInterfaceType
                != NetworkInterfaceType.Tunnel)
            .Select(n => n.GetPhysicalAddress().ToString())
            .Where(s => !string.IsNullOrEmpty(s))
            .Distinct()
            .OrderBy(s => s, StringComparer.Ordinal);
        var material = string.Join("|",
            Environment.MachineName,
            string.Join(",", macs),
            Environment.OSVersion.VersionString);
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(material));
        // Yields 64 lowercase hex characters from the 32-byte digest.
        return Convert.ToHexStringLower(digest);
    }
}
