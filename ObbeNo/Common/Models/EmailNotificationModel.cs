namespace ObbeNo.Common.Models;

/// <summary>
/// A project's e-mail notification template and whether it is sent.
/// </summary>
public class EmailNotificationModel
{
    public int Id { get; set; }

    public Guid ProjectId { get; set; }

    public bool Enable { get; set; }

    public EmailNotificationType Type { get; set; }

    /// <summary>
    /// The recipients, separated by ';'.
    /// </summary>
    public string Address { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// The UTC offset, in hours, that the template's times are shown in.
    /// </summary>
    public int? LocalTimeZone { get; set; }
}
