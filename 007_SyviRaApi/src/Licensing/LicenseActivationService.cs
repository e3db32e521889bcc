using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using SyviRa.Api.Configuration;
using SyviRa.Core.Licensing;
using SyviRa.Core.Entitlement;
using Microsoft.Extensions.Options;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace SyviRa.Api.Licensing;

/// <summary>The result of activating a licence key. <c>Success</c> means the key was exchanged
/// for an entitlement token and persisted; <c>Error</c> is the user-safe reason when it was not;
/// <c>Verdict</c> (only on success) carries what the gate now reports, so the caller can answer
/// the activation request in one round-trip.</summary>
public sealed record LicenseActivationResult(bool Success, string? Error, GateVerdict? Verdict = null);

/// <summary>Activates a licence key against the control plane on demand, so an end user can fix
/// their own licence without a restart.</summary>
public sealed class LicenseActivationService
{
    private readonly IOptions<ActivationOptions> options;
    private readonly ILicenseGate gate;
    private readonly IMachineFingerprintProvider fingerprint;

    /// <summary>Initialises a new instance of the <see cref="LicenseActivationService" /> class.</summary>
    /// <param name="options">The activation configuration (the public key used to verify the token).</param>
    /// <param name="gate">The gate whose state the activation updates.</param>
    /// <param name="fingerprint">The machine fingerprint provider sent with the activation request.</param>
    public LicenseActivationService(
        IOptions<ActivationOptions> options,
        ILicenseGate gate,
        IMachineFingerprintProvider fingerprint)
    {
        this.options = options;
        this.gate = gate;
        this.fingerprint = fingerprint;
        SyncLock = new SemaphoreSlim(1, 1);
        SettingsPath = Path.Combine(AppContext.BaseDirectory, "appsettings.Licence.json");
    }

    /// <summary>
    /// Gets the gate-state lock that serialises activations, so a half-written gate or settings
    /// file is never observed.
    /// </summary>
    public SemaphoreSlim SyncLock { get; }

    /// <summary>Gets or sets the path of the settings file the key is persisted into. Defaults to
    /// <c>appsettings.Licence.json</c> beside the running assembly; a test overrides it.</summary>
    internal string SettingsPath { get; set; }

    /// <summary>
    /// Exchanges <paramref name="key"/> for an entitlement token via the control plane,
    /// verifies the Ed25519 signature against the public key, persists the key into
    /// the settings file, installs the token into the gate, and returns the resulting verdict.
    /// </summary>
    /// <param name="key">The licence key supplied by the end user.</param>
    /// <param name="client">The control-plane client used to validate the key.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>An activation result carrying success, any user-safe error, and the new gate verdict.</returns>
    public async Task<LicenseActivationResult> ActivateAsync(
        string key, IControlPlaneClient client, CancellationToken ct)
    {
        key = key.Trim();
        if (key.Length == 0 || key.Length > 16384)
        {
            return new LicenseActivationResult(false, "invalid_key");
        }

        if (string.IsNullOrWhiteSpace(options.Value.ControlPlaneUrl))
        {
            return new LicenseActivationResult(false, "not_configured");
        }

        // Acquired only after the cheap input checks, so a malformed key or missing URL never
        // waits behind another activation; cancelling here throws before the lock is held.
        await SyncLock.WaitAsync(ct);
        try
        {
            // The fingerprint sent here must match the one recomputed in the signature check, or a
            // genuine token fails verification.
            var result = await client.ActivateAsync(key, fingerprint.GetFingerprint(), ct);
            if (result is null)
            {
                return new LicenseActivationResult(false, "unreachable");
            }

            if (!result.Success)
            {
                return new LicenseActivationResult(false, "rejected");
            }

            var token = result.Token;
            // The token is rejected before anything is written, so a bad token never reaches the
            // settings file or the gate.
            if (token is null || token.Status != "Active" || !VerifyToken(token))
            {
                return new LicenseActivationResult(false, "invalid_token");
            }

            // A unique temporary name per call lets the move replace the settings file in one
            // step, so a crash mid-write never leaves it truncated.
            var temporary = SettingsPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                JsonObject root;
                if (File.Exists(SettingsPath))
                {
                    var json = await File.ReadAllTextAsync(SettingsPath, ct);
                    // A file holding JSON other than an object throws here and is reported as
                    // save_failed rather than overwritten.
                    root = JsonNode.Parse(json)?.AsObject()
                        ?? throw new JsonException("Expected a settings object.");
                }
                else
                {
                    root = new JsonObject();
                }

                // Other keys under Activation and elsewhere in the file are kept; only LicenseKey
                // is replaced.
                var activation = root["Activation"]?.AsObject() ?? new JsonObject();
                activation["LicenseKey"] = key;

                root["Activation"] = activation;
                await File.WriteAllTextAsync(
                    temporary,
                    root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }),
                    ct);
                File.Move(temporary, SettingsPath, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
            {
                return new LicenseActivationResult(false, "save_failed");
            }
            finally
            {
                // Cleanup failures are swallowed so they cannot mask the activation result; after
                // a successful move the file no longer exists.
                try
                {
                    if (File.Exists(temporary))
                        File.Delete(temporary);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            // Applied only after the key is saved, so a failed write leaves the gate unchanged.
            options.Value.LicenseKey = key;
            gate.ApplyToken(token);
            return new LicenseActivationResult(true, null, gate.GetVerdict());
        }
        finally
        {
            SyncLock.Release();
        }
    }

    /// <summary>
    /// Verifies the Ed25519 signature on the entitlement token against the public
    /// key, and checks that the timestamps form a valid window (grace not already past, and
    /// serverTime not implausibly far in the future). Returns false on any parse or signature
    /// failure — the caller treats that as invalid_token.
    /// </summary>
    private bool VerifyToken(EntitlementTokenDto token)
    {
        // The grace end must still be in the future, and the server time may lead the local clock
        // by at most ten minutes to allow for clock skew.
        if (!DateTimeOffset.TryParse(token.ServerTimeUtc, CultureInfo.InvariantCulture, DateTimeStyles.None, out var serverTime)
            || !DateTimeOffset.TryParse(token.GraceUntilUtc, CultureInfo.InvariantCulture, DateTimeStyles.None, out var graceUntil)
            || graceUntil <= DateTimeOffset.UtcNow
            || serverTime > DateTimeOffset.UtcNow.AddMinutes(10))
        {
            return false;
        }

        try
        {
            var verifier = new Ed25519Signer();
            // Resolve prefers the embedded key, so a configured key only takes effect in builds
            // without one; an empty or malformed key throws and yields false.
            verifier.Init(false, new Ed25519PublicKeyParameters(
                Convert.FromBase64String(EmbeddedLicensingKey.Resolve(options.Value.PublicKeyBase64)), 0));
            // The payload is rebuilt from the token fields plus this machine's fingerprint, so a
            // token signed for another machine does not verify here.
            var payloadBytes = System.Text.Encoding.UTF8.GetBytes(
                EntitlementTokenPayload.Build(token.Status, token.ServerTimeUtc, token.GraceUntilUtc, fingerprint.GetFingerprint()));
            verifier.BlockUpdate(payloadBytes, 0, payloadBytes.Length);
            return verifier.VerifySignature(Convert.FromBase64String(token.Signature));
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            // Bad Base64 or a wrong-length key or signature counts as an invalid token rather than
            // an error.
            return false;
        }
    }
}
