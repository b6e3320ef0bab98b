namespace ObbeNo.Common.Models;

/// <summary>
/// The e-mail notifications a project can send, one template each.
/// </summary>
public enum EmailNotificationType
{
    Started,
    End,
    Error,
    ScheduledNotification,
    MigrationItemCompleted,
    MigrationItemFailed
}
