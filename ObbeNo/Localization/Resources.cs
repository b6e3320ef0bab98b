namespace ObbeNo.Localization;

/// <summary>
/// Keys of the general messages. The resources that hold their texts are not in the repository:
/// each member gives its own name.
/// </summary>
public static class Resources
{
    public static string Exception_Argument_Null___ => nameof(Exception_Argument_Null___);
    public static string FolderWithoutName => nameof(FolderWithoutName);
    public static string Audit_Getting_Notification_Filter_Data_Error => nameof(Audit_Getting_Notification_Filter_Data_Error);
    public static string Audit_Getting_Notifications_Error => nameof(Audit_Getting_Notifications_Error);
    public static string Audit_Getting_Polling_Inteval_Error => nameof(Audit_Getting_Polling_Inteval_Error);
    public static string Audit_Set_Notification_As_Viewed_Error => nameof(Audit_Set_Notification_As_Viewed_Error);
}
