namespace SyviRa.Api.Registration;

/// <summary>Sends the confirmation code to the given email address.</summary>
public interface IRegistrationEmail
{
    /// <summary>
    /// The code is sent as given; creating and checking it happens elsewhere.
    /// </summary>
    Task SendAsync(string email, string code, CancellationToken cancellationToken);
}
