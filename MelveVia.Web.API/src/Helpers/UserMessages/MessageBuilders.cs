/*
 * Four static classes group string constants by kind of notice: batches, warnings, info and
 * errors. Each value is produced by nameof, so it equals the member's own identifier and is a
 * compile-time constant. That lets it appear where C# needs a constant, such as attribute
 * arguments and switch case labels.
 */
namespace MelveVia.Web.API.Helpers.UserMessages;

// The keys of the notifications the helpers publish: a notification's title and message are the
// builder's name followed by the member's name (NotificationId is the builder's name), which the
// portal looks up in its texts.

public static class BatchesMessageBuilder
{
    /// <summary>
    /// Because the value comes from nameof, renaming any constant here also changes the key, so the
    /// portal's texts must be renamed with it.
    /// </summary>
    public const string MigrationItemAddedNotificationTitle = nameof(MigrationItemAddedNotificationTitle);
    public const string MigrationItemAddedNotificationMessage = nameof(MigrationItemAddedNotificationMessage);
    public const string MigrationItemUpdatedNotificationTitle = nameof(MigrationItemUpdatedNotificationTitle);
    public const string MigrationItemUpdatedNotificationMessage = nameof(MigrationItemUpdatedNotificationMessage);
    public const string MigrationItemRemovedFromDatabaseNotificationTitle = nameof(MigrationItemRemovedFromDatabaseNotificationTitle);
    public const string MigrationItemRemovedFromDatabaseNotificationMessage = nameof(MigrationItemRemovedFromDatabaseNotificationMessage);
}

public static class WarningMessageBuilder
{
    /// <summary>
    /// WarningMessageBuilder is the only builder with a NotificationId; nameof of the class gives
    /// "WarningMessageBuilder".
    /// </summary>
    public const string NotificationId = nameof(WarningMessageBuilder);
    public const string RestartBackgroundJobMessage = nameof(RestartBackgroundJobMessage);
    public const string CannotStartBackgroundJobMessageTitle = nameof(CannotStartBackgroundJobMessageTitle);
    public const string BackgroundJobNotSupportedForMigrationTypeMessageText = nameof(BackgroundJobNotSupportedForMigrationTypeMessageText);
    /// <summary>
    /// The key is exactly the member's spelling, letter for letter, so a lookup must use that same
    /// spelling.
    /// </summary>
    public const string ClearMisgrationTaskHistoryDataTitle = nameof(ClearMisgrationTaskHistoryDataTitle);
    public const string ClearMisgrationTaskHistoryDataMessage = nameof(ClearMisgrationTaskHistoryDataMessage);
    public const string ClearMigrationTaskHistoryDataErrorTitle = nameof(ClearMigrationTaskHistoryDataErrorTitle);
    public const string ClearMigrationTaskHistoryDataErrorMessage = nameof(ClearMigrationTaskHistoryDataErrorMessage);
}

public static class InfoMessageBuilder
{
    public const string StartOfImportUsersJobMessage = nameof(StartOfImportUsersJobMessage);
    public const string StartOfBackgroundProcessFromCT = nameof(StartOfBackgroundProcessFromCT);
}

public static class ErrorMessageBuilder
{
    /// <summary>
    /// This key differs from the warning builder's
    /// BackgroundJobNotSupportedForMigrationTypeMessageText only by the "2", so the two are
    /// separate keys.
    /// </summary>
    public const string BackgroundJobNotSupportedForMigrationType2MessageText = nameof(BackgroundJobNotSupportedForMigrationType2MessageText);
}
