/*
 * Sends a built MimeMessage over SMTP with MailKit, using the NotificationConfiguration settings.
 * The configured sender replaces any From address. Each call opens its own connection,
 * authenticates only when a user name is set, and closes the connection after sending.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;
using NLog;
using ObbeNo.Common.Notification;

namespace ObbeNo.MasterService.EmailNotifications;

public class EmailSender : IEmailSender
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(EmailSender));

    private readonly NotificationConfiguration _configuration;

    public EmailSender(IOptions<NotificationConfiguration> configuration)
    {
        _configuration = configuration?.Value ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// From the settings' sender address; an InvalidOperationException when no SMTP server is set.
    /// </summary>
    public async Task SendAsync(MimeMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        // Checked before the message is changed, so a missing host leaves the message untouched.
        if (string.IsNullOrEmpty(_configuration.SmtpHost))
        {
            throw new InvalidOperationException($"No SMTP server is set ({nameof(NotificationConfiguration)}:{nameof(NotificationConfiguration.SmtpHost)}).");
        }

        // Any From address already on the message is cleared, so the configured sender is the only
        // one.
        message.From.Clear();
        message.From.Add(MailboxAddress.Parse(_configuration.SenderAddress));
        using var client = new SmtpClient();
        // With SmtpUseSsl set, TLS starts on connect, as on port 465. Otherwise STARTTLS is used
        // when the server offers it, and the connection stays plain when it does not.
        await client.ConnectAsync(_configuration.SmtpHost, _configuration.SmtpPort,
            _configuration.SmtpUseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable);
        if (!string.IsNullOrEmpty(_configuration.SmtpUserName))
        {
            // A null password is sent as an empty string.
            await client.AuthenticateAsync(_configuration.SmtpUserName, _configuration.SmtpPassword ?? string.Empty);
        }

        await client.SendAsync(message);
        await client.DisconnectAsync(true);
        Logger.Info("Sent \"{0}\" to {1}", message.Subject, string.Join(", ", message.To.Mailboxes.Select(m => m.Address)));
    }
}
