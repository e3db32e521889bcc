using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SyviRa.Api.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SyviRa.Core.Licensing;
using SyviRa.Core.Entitlement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace SyviRa.Api.Licensing;

/// <summary>
/// The offline enforcement point. Holds the state of the last verified
/// entitlement token on local disk, checks its signature against the
/// embedded public key, and enforces lock, grace and machine binding from
/// the host clock. No network requests happen on the work path.
/// </summary>
public sealed class LicenseGate : ILicenseGate
{
    /// <summary>How far the host clock may step backwards before it is treated as tampering.</summary>
    private const int ClockSkewMinutes = 10;

    public const string ModeLicensed = "licensed";
    public const string ModeTrial = "trial";
    public const string ModeDisabled = "disabled";

    /// <summary>The high-water clock is worth a disk write once an hour, not per request.</summary>
    private static readonly TimeSpan ObservedClockPersistStep = TimeSpan.FromHours(1);

    private readonly ActivationOptions _options;
    private readonly IMachineFingerprintProvider _fingerprint;
    private readonly ILogger<LicenseGate> _logger;
    private readonly Func<DateTime> _utcNow;

    private readonly string _statePath;
    private readonly string _trialMarkerPath;
    private readonly string _publicKeyBase64;

    private readonly object _lock = new();
    private State _state;
    private DateTime _lastPersistedObserved;

    /// <summary>Production constructor used by DI.</summary>
    public LicenseGate(IOptions<ActivationOptions> options, IMachineFingerprintProvider fingerprint,
                       ILogger<LicenseGate> logger)
        : this(options.Value, fingerprint, logger,
               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyviRa"),
               // Shared across service accounts on the machine, so one installation id is
               // seen even when different accounts run different copies
               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyviRa"),
               () => DateTime.UtcNow)
    {
    }

    /// <summary>Internal constructor with injectable state location and clock.</summary>
    internal LicenseGate(ActivationOptions options, IMachineFingerprintProvider fingerprint, ILogger<LicenseGate> logger,
                         string stateDirectory, string sharedDirectory, Func<DateTime> utcNow)
    {
        _options = options;
        _fingerprint = fingerprint;
        _logger = logger;
        _utcNow = utcNow;

        _publicKeyBase64 = EmbeddedLicensingKey.Resolve(_options.PublicKeyBase64);

        if (_options.EnforceActivation && !EmbeddedLicensingKey.IsEmbedded)
        {
            // Without an embedded key the build still works, with the
            // host-replaceable key from configuration.
            _logger.LogWarning(
                "Licence enforcement is on but this build has no embedded public key; falling back to configuration, which the host can replace.");
        }

        _statePath = Path.Combine(stateDirectory, "license-state.json");
        _trialMarkerPath = Path.Combine(sharedDirectory, "trial.json");
        _state = LoadState();
        _lastPersistedObserved = _state.MaxObservedUtc;
    }

    // ---------------- token ingestion ----------------

    public void ApplyToken(EntitlementTokenDto token)
    {
        var fingerprint = _fingerprint.GetFingerprint();
        var payload = EntitlementTokenPayload.Build(
            token.Status, token.ServerTimeUtc, token.GraceUntilUtc, fingerprint);

        // The payload is rebuilt from the token fields plus this machine's fingerprint, so a token
        // signed for another machine fails here rather than being bound to this one.
        if (!VerifySignature(payload, token.Signature))
        {
            _logger.LogWarning("Entitlement token signature invalid — ignored.");
            return;
        }

        if (!TryParseUtc(token.ServerTimeUtc, out var serverTime) ||
            !TryParseUtc(token.GraceUntilUtc, out var graceUntil))
        {
            _logger.LogWarning("Entitlement token has unparseable timestamps — ignored.");
            return;
        }

        lock (_lock)
        {
            // Only ever raised: an older token cannot pull the clock high-water mark back, so
            // replaying it gives no room to set the clock back.
            if (serverTime > _state.MaxServerTimeUtc)
                _state.MaxServerTimeUtc = serverTime;

            _state.Fingerprint = fingerprint;

            // Any other status string still updates the fingerprint and the server-time high-water
            // mark, but leaves the allow/deny state as it was.
            switch (token.Status)
            {
                case "Active":
                    _state.Denied = false;
                    _state.Reason = null;
                    _state.GraceUntilUtc = graceUntil;
                    break;
                case "Revoked":
                case "Suspended":
                    // A denial keeps the previous GraceUntilUtc; a later Active token clears
                    // Denied and sets a new grace end.
                    _state.Denied = true;
                    _state.Reason = token.Status.ToLowerInvariant();
                    break;
            }

            SaveState();
        }
    }

    // ---------------- decision ----------------

    public bool IsWorkAllowed(out string? reason)
    {
        var verdict = GetVerdict();
        reason = verdict.Reason;
        return verdict.Allowed;
    }

    public GateVerdict GetVerdict()
    {
        if (!_options.EnforceActivation)
            return new GateVerdict(true, null, ModeDisabled);

        lock (_lock)
        {
            var now = _utcNow();
            // The larger of the two marks counts: the latest signed server time or the latest host
            // time seen.
            var highWater = _state.MaxServerTimeUtc > _state.MaxObservedUtc
                ? _state.MaxServerTimeUtc : _state.MaxObservedUtc;

            // The check runs before ObserveClock, so a rewound clock never lowers the mark.
            // Example: with a high-water mark of 12:00, 11:51 passes and 11:49 is refused.
            if (highWater != default && now < highWater.AddMinutes(-ClockSkewMinutes))
                return new GateVerdict(false, "clock_tampered", CurrentMode());

            ObserveClock(now);

            if (_state.Denied)
                return new GateVerdict(false, _state.Reason ?? "denied", ModeLicensed);

            // No token has ever been verified: the host is in its evaluation period.
            if (_state.GraceUntilUtc == default)
            {
                var trialStart = ResolveTrialStart(now);
                // A negative TrialDays is clamped to zero, so the trial ends at its start.
                var trialEnd = trialStart.AddDays(Math.Max(0, _options.TrialDays));

                return now > trialEnd
                    ? new GateVerdict(false, "trial_expired", ModeTrial, trialEnd)
                    : new GateVerdict(true, null, ModeTrial, trialEnd);
            }

            // Once a grace end is stored, the trial no longer matters; an expired grace end denies
            // work until a newer Active token arrives.
            return now > _state.GraceUntilUtc
                ? new GateVerdict(false, "grace_expired", ModeLicensed, _state.GraceUntilUtc)
                : new GateVerdict(true, null, ModeLicensed, _state.GraceUntilUtc);
        }
    }

    private string CurrentMode() => _state.GraceUntilUtc != default ? ModeLicensed : ModeTrial;

    // ---------------- clock & trial ----------------

    /// <summary>
    /// Raises the high-water clock. Held in memory and saved with the other
    /// state as a side effect: this runs on the request path, so it must not
    /// cost a disk write of its own each time.
    /// </summary>
    private void ObserveClock(DateTime now)
    {
        // A clock that moves backwards within the allowed skew leaves the mark unchanged.
        if (now <= _state.MaxObservedUtc) return;
        _state.MaxObservedUtc = now;

        // With hourly persistence, a restart can lose up to an hour of the observed mark; the
        // signed server time is saved on every token.
        if (now - _lastPersistedObserved < ObservedClockPersistStep) return;
        _lastPersistedObserved = now;
        SaveState();
    }

    /// <summary>
    /// Resolves the trial start, keeping the <em>earliest</em> value seen
    /// from two stores: this account's own state and a machine-wide marker
    /// shared across service accounts. Running several instances under
    /// different accounts would otherwise hand each account its own fresh
    /// evaluation period.
    /// </summary>
    private DateTime ResolveTrialStart(DateTime now)
    {
        var fingerprint = _fingerprint.GetFingerprint();
        var markerStart = ReadTrialMarker(fingerprint);

        var start = now;
        if (_state.TrialStartUtc != default) start = _state.TrialStartUtc;
        // Only an earlier marker wins, so neither store can push the start later. A missing,
        // unreadable or other-machine marker counts as absent.
        if (markerStart != default && markerStart < start) start = markerStart;

        // Saving only on change keeps this request-path call from writing the state file every
        // time.
        if (_state.TrialStartUtc != start)
        {
            _state.TrialStartUtc = start;
            _state.Fingerprint = fingerprint;
            SaveState();
            _logger.LogInformation("Running unlicensed: evaluation period started {Start:u}, {Days} day(s).",
                start, _options.TrialDays);
        }

        // The marker is rewritten when it is missing or later than the resolved start, so both
        // stores end up holding the earliest value.
        if (markerStart != start)
            WriteTrialMarker(fingerprint, start);

        return start;
    }

    /// <summary>The marker's start, or <c>default</c> if there is no usable marker.</summary>
    private DateTime ReadTrialMarker(string fingerprint)
    {
        try
        {
            if (!File.Exists(_trialMarkerPath)) return default;

            var marker = JsonSerializer.Deserialize<TrialMarker>(File.ReadAllText(_trialMarkerPath));
            // A marker from another fingerprint is ignored, so a copied shared directory does not
            // carry its start over.
            if (marker == null || marker.Fingerprint != fingerprint) return default;

            return TryParseUtc(marker.TrialStartUtc ?? string.Empty, out var start) ? start : default;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not read the evaluation marker.");
            return default;
        }
    }

    private void WriteTrialMarker(string fingerprint, DateTime start)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_trialMarkerPath)!);
            var marker = new TrialMarker
            {
                Fingerprint = fingerprint,
                TrialStartUtc = start.ToString("O", System.Globalization.CultureInfo.InvariantCulture),
            };
            File.WriteAllText(_trialMarkerPath, JsonSerializer.Serialize(marker));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not persist the evaluation marker.");
        }
    }

    // ---------------- crypto ----------------

    private bool VerifySignature(string payload, string? signatureBase64)
    {
        // A missing key or signature is reported as an invalid signature, so the token is ignored.
        if (string.IsNullOrWhiteSpace(_publicKeyBase64) || string.IsNullOrWhiteSpace(signatureBase64))
            return false;

        try
        {
            var publicKey = Convert.FromBase64String(_publicKeyBase64);
            var signature = Convert.FromBase64String(signatureBase64);
            var data = Encoding.UTF8.GetBytes(payload);

            var verifier = new Ed25519Signer();
            // Malformed base64 or a key of the wrong length throws, and the catch below turns that
            // into a failed verification.
            verifier.Init(false, new Ed25519PublicKeyParameters(publicKey, 0));
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error verifying entitlement token signature.");
            return false;
        }
    }

    private static bool TryParseUtc(string s, out DateTime value)
        => DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.RoundtripKind, out value);

    // ---------------- state persistence ----------------

    private State LoadState()
    {
        try
        {
            if (File.Exists(_statePath))
            {
                var json = File.ReadAllText(_statePath);
                var state = JsonSerializer.Deserialize<State>(json);
                // State saved under another fingerprint is discarded, so a copied state file
                // starts over on a new machine.
                if (state != null && state.Fingerprint == _fingerprint.GetFingerprint())
                    return state;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not load license state — starting fresh.");
        }
        return new State();
    }

    private void SaveState()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_statePath)!);
            // A write failure is only logged; the in-memory state stays in force until the process
            // restarts.
            File.WriteAllText(_statePath, JsonSerializer.Serialize(_state));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not persist license state.");
        }
    }

    private sealed class State
    {
        public string? Fingerprint { get; set; }
        public DateTime MaxServerTimeUtc { get; set; }
        public DateTime MaxObservedUtc { get; set; }
        public DateTime TrialStartUtc { get; set; }
        public DateTime GraceUntilUtc { get; set; }
        public bool Denied { get; set; }
        public string? Reason { get; set; }
    }

    /// <summary>What is stored in the machine-wide shared directory (see <see cref="ResolveTrialStart"/>).</summary>
    private sealed class TrialMarker
    {
        public string? Fingerprint { get; set; }
        public string? TrialStartUtc { get; set; }
    }
}
