using ObbeNo.Common.Models;

namespace ObbeNo.Domain.EmailNotifications;

/// <summary>
/// The place holders that the migration service fills into a template (<c>{{ name }}</c>), by the
/// template's type. Only the schedule summary has a sender (the e-mail notifications service);
/// no other type is sent, so none has place holders.
/// </summary>
public static class EmailNotificationParameters
{
    public const string Project = "project";
    public const string Date = "date";
    public const string Schedule = "schedule";

    public static IReadOnlyList<string> For(EmailNotificationType type) => type switch
    {
        EmailNotificationType.ScheduledNotification => [Project, Date, Schedule],
        _ => []
    };
}
