/*
 * Checks that a licence issued with a private key validates under the matching public key.
 * Expired, tampered and blank licences each map to their own state. Configurator grant signatures
 * must change when the machine name changes. Services makes a fresh key pair per test, so the
 * issuer holds the private key and the validator holds only the public one.
 */
using System.Text;
using SyviRa.Core.Licensing;

namespace SyviRa.Tests;

public class LicenseServiceTests
{
    private static (LicenseService Issuer, LicenseService Validator) Services()
    {
        // This instance, built with null, only generates the key pair.
        var (publicKey, privateKey) = new LicenseService(null).GenerateKeyPair();
        return (new LicenseService(null, privateKey), new LicenseService(publicKey));
    }

    [Fact]
    public void ValidLicenceValidates()
    {
        var (issuer, validator) = Services();
        var until = DateTime.UtcNow.AddDays(30);

        var result = validator.Validate(issuer.Issue(new LicenseInfo { ValidUntil = until }));

        Assert.Equal(LicenseState.Valid, result.State);
        Assert.Equal(until, result.Info!.ValidUntil);
    }

    [Fact]
    public void ExpiredLicenceIsExpired()
    {
        var (issuer, validator) = Services();

        var result = validator.Validate(issuer.Issue(new LicenseInfo { ValidUntil = DateTime.UtcNow.AddDays(-1) }));

        Assert.Equal(LicenseState.Expired, result.State);
        Assert.False(result.IsValid);
    }

    [Fact]
    public void TamperedLicenceIsRefused()
    {
        var (issuer, validator) = Services();
        var blob = issuer.Issue(new LicenseInfo { ValidUntil = DateTime.UtcNow.AddDays(-1) });
        // A later expiry under the original signature.
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"validUntil\":\"2999-01-01T00:00:00Z\"}"))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // The blob is read as payload and signature separated by a dot, and the issued signature
        // is reattached to the forged payload.
        var forged = payload + "." + blob.Split('.')[1];

        var result = validator.Validate(forged);

        Assert.Equal(LicenseState.Invalid, result.State);
        Assert.Equal("bad_signature", result.Reason);
    }

    [Fact]
    public void AbsentLicenceIsAbsent()
    {
        var (_, validator) = Services();

        // Input of only whitespace counts as absent, not invalid.
        var result = validator.Validate("  ");

        Assert.Equal(LicenseState.Absent, result.State);
        Assert.False(result.IsValid);
    }

    [Fact]
    public void ConfiguratorGrantSignatureBindsTheMachine()
    {
        var (signer, verifier) = Services();
        Guid account = Guid.NewGuid(), installation = Guid.NewGuid(), project = Guid.NewGuid(), reservation = Guid.NewGuid();
        var until = new DateTime(2030, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var signature = signer.SignPayload(ConfiguratorGrantPayload.Build(account, installation, "machine-a", project, reservation, until));

        // A stored value read back with another sub-second precision still verifies.
        Assert.True(verifier.VerifyPayload(ConfiguratorGrantPayload.Build(account, installation, "machine-a", project, reservation,
            until.AddTicks(5)), signature));
        // Changing only the machine name from "machine-a" to "machine-b" must make verification
        // fail, which ties the signature to one machine.
        Assert.False(verifier.VerifyPayload(ConfiguratorGrantPayload.Build(account, installation, "machine-b", project, reservation, until), signature));
    }
}
