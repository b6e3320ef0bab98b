using MimeKit;

namespace ObbeNo.MasterService.EmailNotifications;

/// <summary>
/// Sends the e-mail notifications through the SMTP server of the settings.
/// </summary>
public interface IEmailSender
{
    Task SendAsync(MimeMessage message);
}
