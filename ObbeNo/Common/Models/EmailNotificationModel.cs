namespace ObbeNo.Common.Models;

/// <summary>
/// A project's e-mail notification template and whether it is sent.
/// </summary>
public class EmailNotificationModel
{
    public int Id { get; set; }

    public Guid ProjectId { get; set; }

    public bool Enable { get; set; }
}
