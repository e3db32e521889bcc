/*
 * Signs and checks licenses and text payloads with Ed25519 through BouncyCastle, using keys passed
 * in Base64. A license is the camelCase JSON of a LicenseInfo, then a dot, then the signature,
 * both in unpadded Base64Url. Validate reverses Issue: it verifies the signature before parsing
 * the JSON and checks expiry last. SignPayload and VerifyPayload work on UTF-8 text and use
 * standard Base64 signatures. Signing without a private key throws, while verifying without a
 * public key returns a failure instead.
 */
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace SyviRa.Core.Licensing;

public class LicenseService : ILicenseService
{
    private readonly byte[]? _publicKey;
    private readonly byte[]? _privateKey;
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Either key may be null or blank, which leaves that side unconfigured; a value that is not
    /// valid Base64 makes the constructor throw.
    /// </summary>
    public LicenseService(string? publicKeyBase64, string? privateKeyBase64 = null)
    {
        _publicKey = Decode(publicKeyBase64);
        _privateKey = Decode(privateKeyBase64);
    }

    public string Issue(LicenseInfo info)
    {
        if (_privateKey is null) throw new InvalidOperationException("No private key configured; cannot issue licenses.");
        // The signature covers these exact serialized bytes, which are also embedded in the blob,
        // so Validate checks the bytes themselves and never a re-serialized object.
        var payload = JsonSerializer.SerializeToUtf8Bytes(info, JsonOpts);
        var signer = new Ed25519Signer();
        signer.Init(true, new Ed25519PrivateKeyParameters(_privateKey, 0));
        signer.BlockUpdate(payload, 0, payload.Length);
        var sig = signer.GenerateSignature();
        return Base64Url(payload) + "." + Base64Url(sig);
    }
    public LicenseValidationResult Validate(string? licenseBlob)
    {
        if (string.IsNullOrWhiteSpace(licenseBlob)) return LicenseValidationResult.Absent();
        if (_publicKey is null) return LicenseValidationResult.Invalid("no_public_key");
        // A valid blob has exactly one dot, because Base64Url output never contains one; "a.b.c"
        // or a blob with no dot yields "malformed".
        var parts = licenseBlob.Split('.');
        if (parts.Length != 2) return LicenseValidationResult.Invalid("malformed");
        byte[] payload, sig;
        try { payload = FromBase64Url(parts[0]); sig = FromBase64Url(parts[1]); }
        catch { return LicenseValidationResult.Invalid("malformed"); }
        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(_publicKey, 0));
        verifier.BlockUpdate(payload, 0, payload.Length);
        if (!verifier.VerifySignature(sig)) return LicenseValidationResult.Invalid("bad_signature");
        LicenseInfo? info;
        try { info = JsonSerializer.Deserialize<LicenseInfo>(payload, JsonOpts); }
        catch { return LicenseValidationResult.Invalid("malformed_payload"); }
        if (info is null) return LicenseValidationResult.Invalid("malformed_payload");
        // Expiry is checked only after the signature is verified, and an expired license still
        // returns its info.
        if (info.ValidUntil < DateTime.UtcNow) return LicenseValidationResult.Expired(info);
        return LicenseValidationResult.Ok(info);
    }

    public string SignPayload(string payload)
    {
        if (_privateKey is null) throw new InvalidOperationException("No private key configured; cannot sign.");
        var bytes = Encoding.UTF8.GetBytes(payload);
        var signer = new Ed25519Signer();
        signer.Init(true, new Ed25519PrivateKeyParameters(_privateKey, 0));
        signer.BlockUpdate(bytes, 0, bytes.Length);
        return Convert.ToBase64String(signer.GenerateSignature());
    }
    public bool VerifyPayload(string payload, string signatureBase64)
    {
        // Returns false instead of throwing when the key is missing or the signature is blank or
        // not Base64.
        if (_publicKey is null || string.IsNullOrWhiteSpace(signatureBase64)) return false;
        byte[] sig;
        try { sig = Convert.FromBase64String(signatureBase64); } catch { return false; }
        var bytes = Encoding.UTF8.GetBytes(payload);
        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(_publicKey, 0));
        verifier.BlockUpdate(bytes, 0, bytes.Length);
        return verifier.VerifySignature(sig);
    }

    public (string PublicKeyBase64, string PrivateKeyBase64) GenerateKeyPair()
    {
        var gen = new Ed25519KeyPairGenerator();
        gen.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var kp = gen.GenerateKeyPair();
        var pub = ((Ed25519PublicKeyParameters)kp.Public).GetEncoded();
        var priv = ((Ed25519PrivateKeyParameters)kp.Private).GetEncoded();
        return (Convert.ToBase64String(pub), Convert.ToBase64String(priv));
    }

    private static byte[]? Decode(string? base64) => string.IsNullOrWhiteSpace(base64) ? null : Convert.FromBase64String(base64);
    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    private static byte[] FromBase64Url(string s)
    {
        string r = s.Replace('-', '+').Replace('_', '/');
        // Restores padding from the length mod 4: a length of 6 gains "==" and a length of 7 gains
        // "=". A remainder of 1 is left as is and fails in FromBase64String, which Validate
        // reports as malformed.
        switch (r.Length % 4) { case 2: r += "=="; break; case 3: r += "="; break; }
        return Convert.FromBase64String(r);
    }
}
