namespace SyviRa.Core.Licensing;

/// <summary>
/// Absent is the default value, so an unset state means no licence rather than a valid one.
/// </summary>
public enum LicenseState
{
    Absent,
    Valid,
    Invalid,
    Expired
}

/// <summary>
/// Per-tenant license issuing and validation.
/// </summary>
public interface ILicenseService
{
    /// <summary>Issues a signed license blob for the tenant.</summary>
    string Issue(LicenseInfo info);

    /// <summary>Validates the blob and returns its information.</summary>
    LicenseValidationResult Validate(string licenseBlob);

    /// <summary>Generates the server key pair (public, private) in base64.</summary>
    (string PublicKeyBase64, string PrivateKeyBase64) GenerateKeyPair();

    /// <summary>Signs an arbitrary payload with the server private key and returns base64.</summary>
    string SignPayload(string payload);

    /// <summary>Verifies a base64 signature with the server public key.</summary>
    bool VerifyPayload(string payload, string signatureBase64);
}
