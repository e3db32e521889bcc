/*
 * Sends a bilingual Spanish/English verification-code email over SMTP, reading the registration
 * settings on every send.
 */
using Microsoft.Extensions.Options;
using System.Net;
using System.Net.Mail;

namespace SyviRa.Api.Registration;

public sealed class SmtpRegistrationEmail(IOptions<CustomerRegistrationOptions> options) : IRegistrationEmail
{
    public async Task SendAsync(string email, string code, CancellationToken cancellationToken)
    {
        var o = options.Value;
        // A missing host or sender throws InvalidOperationException, which the global exception
        // handler reports as 400 with this message.
        if (string.IsNullOrWhiteSpace(o.SmtpHost) || string.IsNullOrWhiteSpace(o.SenderEmail))
            throw new InvalidOperationException("Registration email is not configured.");
        // SSL is always requested, and credentials are attached only when a user name is set.
        using var client = new SmtpClient(o.SmtpHost, o.SmtpPort) { EnableSsl = true, UseDefaultCredentials = false };
        if (!string.IsNullOrEmpty(o.SmtpUser)) client.Credentials = new NetworkCredential(o.SmtpUser, o.SmtpPassword);
        using var mail = new MailMessage(o.SenderEmail, email)
        {
            Subject = "SyviRa - Código de verificación / Verification code",
            Body = "Tu código de alta / Your registration code: " + code +
                   "\n\nCaduca en 10 minutos / Expires in 10 minutes." +
                   "\nSi no has solicitado el alta, ignora este correo / If you did not request this, ignore this email."
        };
        await client.SendMailAsync(mail, cancellationToken);
    }
}
