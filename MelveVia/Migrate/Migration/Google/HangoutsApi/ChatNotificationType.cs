namespace MelveVia.Migrate.Migration.Google.HangoutsApi;

/// <summary>
/// None leaves the notification behaviour unset, whereas Silent suppresses notification explicitly.
/// </summary>
public enum ChatNotificationType
{
    None = 0,
    ForceNotify = 1,
    Silent = 2,

    // Another spelling that callers use for the value above.
    Default = None
}
