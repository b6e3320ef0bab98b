namespace ObbeNo.Common.Notification;

/// <summary>
/// What a notification is about, where the portal treats it apart.
/// </summary>
public enum MetaType
{
    NotSet,
    Project,
    CONNECTION_BATCH_COPY_TO_NEW_BATCH,
    AdminFlooderNotification,
    UserFlooderNotification
}
