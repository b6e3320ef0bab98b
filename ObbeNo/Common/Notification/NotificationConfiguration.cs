namespace ObbeNo.Common.Notification;

/// <summary>
/// The settings section of the portal's notifications, and the SMTP server that the migration
/// service sends its e-mail notifications through.
/// </summary>
public class NotificationConfiguration
{
    /// <summary>
    /// How often, in minutes, the portal asks for new notifications.
    /// </summary>
    public int NotificationsIntervalPeriod { get; set; } = 1;

    /// <summary>
    /// The SMTP server's host; unset, no e-mail notification is sent.
    /// </summary>
    public string? SmtpHost { get; set; }

    public int SmtpPort { get; set; } = 25;

    /// <summary>
    /// TLS from the connection's start; otherwise STARTTLS where the server offers it.
    /// </summary>
    public bool SmtpUseSsl { get; set; }

    /// <summary>
    /// The account the mails are sent with; unset, the server is not signed in to.
    /// </summary>
    public string? SmtpUserName { get; set; }

    public string? SmtpPassword { get; set; }

    /// <summary>
    /// The mails' sender address.
    /// </summary>
    public string SenderAddress { get; set; } = string.Empty;
}
