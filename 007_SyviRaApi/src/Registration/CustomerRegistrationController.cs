/*
 * Enrolls customers found in an external directory as local user accounts, in three steps: lookup,
 * an emailed code, then signup. Every endpoint first checks that registration is enabled and a
 * customer group is configured, and normalizes and validates the tax id the same way. SendCode
 * creates a challenge tied to the tax id and the directory email, VerifyCode checks it without
 * spending it, and Signup consumes it before creating the account. Directory or mail failures
 * become a 503 with only the exception type logged, while cancellation still propagates.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyviRa.Core.Entities;
using SyviRa.Infrastructure.Data;
using SyviRa.Infrastructure.Identity;
using System.Data;
using System.Text.Json;
using System.Text.RegularExpressions;
using Texts = SyviRa.Api.Localization.ApiTexts;

namespace SyviRa.Api.Registration;

/// <summary>Public self-service enrollment of verified customers.</summary>
[ApiController]
[Route("api/customer-registration")]
[AllowAnonymous]
[EnableRateLimiting("customer-registration")]
[ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
public sealed class CustomerRegistrationController(
    ICustomerDirectory directory,
    IRegistrationEmail mail,
    RegistrationChallenges challenges,
    IOptions<CustomerRegistrationOptions> options,
    UserManager<ApplicationUser> users,
    RoleManager<IdentityRole> roles,
    AppDbContext context,
    ILogger<CustomerRegistrationController> logger) : ControllerBase
{
    /// <summary>
    /// Registration counts as available only when it is enabled and CustomerGroupId is not the
    /// empty Guid.
    /// </summary>
    private bool Ready => options.Value.Enabled && options.Value.CustomerGroupId != Guid.Empty;

    /// <summary>
    /// Trims the value, strips inner spaces and hyphens, then uppercases it, so " ab-12 345"
    /// becomes "AB12345"; tabs or other characters are left in place and then fail ValidTaxId.
    /// </summary>
    public static string NormalizeTaxId(string value) =>
        value.Trim().Replace(" ", "", StringComparison.Ordinal).Replace("-", "", StringComparison.Ordinal).ToUpperInvariant();

    /// <summary>
    /// After normalization, the tax id must be 5 to 32 characters, all ASCII uppercase letters or
    /// digits.
    /// </summary>
    private static bool ValidTaxId(string value) => Regex.IsMatch(value, @"\A[A-Z0-9]{5,32}\z");

    private ObjectResult Unavailable() => StatusCode(503, new { Ok = false, Error = "registration_unavailable" });

    [HttpPost("lookup")]
    public async Task<IActionResult> Lookup(CustomerLookupRequest request, CancellationToken cancellationToken)
    {
        if (!Ready) return Unavailable();
        var taxId = NormalizeTaxId(request.TaxId);
        if (!ValidTaxId(taxId)) return BadRequest(new { Ok = false, Error = "invalid_tax_id" });
        try
        {
            var customer = await directory.FindAsync(taxId, cancellationToken);
            // The response only says whether a customer exists; UseCodeLogin is always true.
            return Ok(new { Ok = true, Data = new { Found = customer is not null, UseCodeLogin = true } });
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogWarning("Customer lookup unavailable ({ErrorType})", exception.GetType().Name);
            return Unavailable();
        }
    }

    [HttpPost("send-code")]
    public async Task<IActionResult> SendCode(CustomerLookupRequest request, CancellationToken cancellationToken)
    {
        if (!Ready) return Unavailable();
        var taxId = NormalizeTaxId(request.TaxId);
        if (!ValidTaxId(taxId)) return BadRequest(new { Ok = false, Error = "invalid_tax_id" });
        // The id is declared outside the try so the catch block can discard a challenge whose
        // email failed to send; if FindAsync throws, it is still null and nothing is removed.
        string? challengeId = null;
        try
        {
            var customer = await directory.FindAsync(taxId, cancellationToken);
            if (customer is null) return NotFound(new { Ok = false, Error = "customer_not_found" });
            (challengeId, var code) = challenges.Create(taxId, customer.Email);
            await mail.SendAsync(customer.Email, code, cancellationToken);
            return Ok(new { Ok = true, Data = new { ChallengeId = challengeId } });
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            if (challengeId is not null) challenges.Remove(challengeId);
            logger.LogWarning("Registration email unavailable ({ErrorType})", exception.GetType().Name);
            return Unavailable();
        }
    }

    [HttpPost("signup")]
    public async Task<IActionResult> Signup(CustomerSignupRequest request, CancellationToken cancellationToken)
    {
        if (!Ready) return Unavailable();
        var taxId = NormalizeTaxId(request.TaxId);
        if (!ValidTaxId(taxId)) return BadRequest(new { Ok = false, Error = "invalid_tax_id" });
        // The password needs an uppercase letter, a lowercase letter, a digit and a symbol that is
        // not whitespace, so "Abc1!" passes; users.CreateAsync applies further checks later.
        if (!Regex.IsMatch(request.Password, "[A-Z]")
            || !Regex.IsMatch(request.Password, "[a-z]")
            || !Regex.IsMatch(request.Password, "[0-9]")
            || !Regex.IsMatch(request.Password, "[^A-Za-z0-9\\s]"))
            return BadRequest(new { Ok = false, Error = "invalid_password" });

        CustomerRecord? customer;
        try { customer = await directory.FindAsync(taxId, cancellationToken); }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogWarning("Registration directory unavailable ({ErrorType})", exception.GetType().Name);
            return Unavailable();
        }
        if (customer is null) return NotFound(new { Ok = false, Error = "customer_not_found" });
        // The group and the "User" role are checked before the code is consumed, so a
        // misconfigured setup returns 503 without spending the customer's code.
        if (!await context.UserGroups.AnyAsync(group => group.Id == options.Value.CustomerGroupId, cancellationToken)
            || !await roles.RoleExistsAsync("User"))
            return Unavailable();
        // VerifyCode checks with consume: false, so a code it accepted can still be used here.
        if (!challenges.Consume(request.ChallengeId, request.Code, taxId, customer.Email))
            return BadRequest(new { Ok = false, Error = "invalid_code" });

        // The duplicate checks and every insert share one serializable transaction. An early
        // return disposes it without a commit, which rolls back a user that users.CreateAsync has
        // already written.
        await using var transaction = await context.Database.BeginTransactionAsync(IsolationLevel.Serializable, cancellationToken);
        try
        {
            // This builds the exact JSON fragment that the MetadataJson serialization below writes
            // for the customer number, for example "customerNumber":42, so a substring match can
            // find an earlier enrollment.
            var customerMarker = $"\"customerNumber\":{JsonSerializer.Serialize(customer.Number)}";
            var alreadyEnrolled = await context.Users.AnyAsync(
                user => user.MetadataJson != null && user.MetadataJson.Contains(customerMarker), cancellationToken);
            // Any of these makes the request a conflict: the customer number already appears in
            // some user's metadata, the directory email is taken, or the trimmed user name is
            // taken.
            if (alreadyEnrolled
                || await users.FindByEmailAsync(customer.Email) is not null
                || await users.FindByNameAsync(request.UserName.Trim()) is not null)
                return Conflict(new { Ok = false, Error = "account_exists" });

            // The email is marked confirmed because it comes from the directory record and the
            // code was just consumed for that address.
            var user = new ApplicationUser
            {
                UserName = request.UserName.Trim(), Email = customer.Email, EmailConfirmed = true,
                FullName = customer.Name, IsActive = true, CreatedAt = DateTime.UtcNow,
                MetadataJson = JsonSerializer.Serialize(new { TaxId = taxId, customerNumber = customer.Number, CustomerName = customer.Name })
            };
            var created = await users.CreateAsync(user, request.Password);
            if (!created.Succeeded) return BadRequest(new { Ok = false, Error = "invalid_account" });
            var roleResult = await users.AddToRoleAsync(user, "User");
            // Only DbUpdateException is caught below, so this exception propagates and the
            // uncommitted transaction undoes the created user.
            if (!roleResult.Succeeded) throw new InvalidOperationException(Texts.ClientRoleAssignmentFailed.Original());
            context.UserGroupMembers.Add(new UserGroupMember
            {
                UserId = user.Id, UserGroupId = options.Value.CustomerGroupId, AddedAt = DateTime.UtcNow
            });
            // The membership row must be saved before the commit. Otherwise the user would be
            // committed without the customer group.
            await context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            return StatusCode(201, new { Ok = true, Data = new { Email = customer.Email, customer.Name, customer.Number } });
        }
        catch (DbUpdateException) { return Conflict(new { Ok = false, Error = "account_exists" }); }
    }

    [HttpPost("verify-code")]
    public async Task<IActionResult> VerifyCode(CustomerVerificationRequest request, CancellationToken cancellationToken)
    {
        if (!Ready) return Unavailable();
        var taxId = NormalizeTaxId(request.TaxId);
        if (!ValidTaxId(taxId)) return BadRequest(new { Ok = false, Error = "invalid_tax_id" });
        try
        {
            var customer = await directory.FindAsync(taxId, cancellationToken);
            // An unknown tax id and a wrong code both return invalid_code, so the response does
            // not tell the two cases apart.
            if (customer is null || !challenges.Verify(request.ChallengeId, request.Code, taxId, customer.Email, consume: false))
                return BadRequest(new { Ok = false, Error = "invalid_code" });
            return Ok(new { Ok = true, Data = new { customer.Name, customer.Number, customer.Email } });
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogWarning("Customer verification unavailable ({ErrorType})", exception.GetType().Name);
            return Unavailable();
        }
    }
}
