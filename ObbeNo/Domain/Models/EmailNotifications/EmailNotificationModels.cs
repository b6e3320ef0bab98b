using System.Text.Json;
using System.Text.Json.Serialization;
using ObbeNo.Common.Models;

namespace ObbeNo.Domain.Models.EmailNotifications;

// The templates whose type carries settings of its own (the portal's form sends them as the
// template's Data). What they hold is the portal's: no caller names a member, so each keeps the
// values it is given, as they are given.

public class MigrationSummaryEmailNotificationModel : EmailNotificationModel
{
    public MigrationSummaryEmailNotificationData? Data { get; set; }
}

public class ScheduledEmailNotificationModel : EmailNotificationModel
{
    public ScheduledEmailNotificationData? Data { get; set; }
}

public class MigrationItemFailedNotificationModel : EmailNotificationModel
{
    public MigrationItemFailedNotificationData? Data { get; set; }
}

public class MigrationItemCompletedEmailNotificationModel : EmailNotificationModel
{
    public UserCompletedEmailNotificationData? Data { get; set; }
}

public abstract class EmailNotificationData
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; } = new();
}

public class MigrationSummaryEmailNotificationData : EmailNotificationData;

public class ScheduledEmailNotificationData : EmailNotificationData;

public class MigrationItemFailedNotificationData : EmailNotificationData;

public class UserCompletedEmailNotificationData : EmailNotificationData;
