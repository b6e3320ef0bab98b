namespace MelveVia.Migrate.Migration.Google.HangoutsApi;

using MessagesResource = global::Google.Apis.HangoutsChat.v1.SpacesResource.MessagesResource;


/// <summary>
/// Resolves customer-configured notification behavior into Google Chat message options.
/// Centralizes import-mode and reply replay rules.
/// </summary>
public static class ChatNotificationOptionResolver
{
    /// <summary>
    /// Resolves the Google Chat notification option for a replayed message.
    /// Reply messages are suppressed only in silent mode, and import mode always disables delivery noise.
    /// </summary>
    /// <param name="notificationType">The configured notification behavior from the migration request.</param>
    /// <param name="isReply">True when the source message was a thread reply.</param>
    /// <param name="isImportMode">True when the migration uses indirect import mode.</param>
    /// <returns>The Google Chat notification option, or null when no override should be sent.</returns>
    public static MessagesResource.CreateRequest.CreateMessageNotificationOptionsNotificationTypeEnum? Resolve(
        ChatNotificationType notificationType,
        bool isReply,
        bool isImportMode)
    {
        // Default means no option is sent with the request, whatever the mode or reply state.
        if (notificationType == ChatNotificationType.Default)
        {
            return null;
        }

        // Import mode always drops the option; silent replies also send none rather than an
        // explicit silent flag.
        if (isImportMode || (notificationType == ChatNotificationType.Silent && isReply))
        {
            return null;
        }

        // Only force-notify and silent map to an option; any other value sends none. Example:
        // ForceNotify with a reply in direct mode gives FORCENOTIFY.
        return notificationType switch
        {
            ChatNotificationType.ForceNotify =>
                MessagesResource.CreateRequest.CreateMessageNotificationOptionsNotificationTypeEnum.FORCENOTIFY,
            ChatNotificationType.Silent =>
                MessagesResource.CreateRequest.CreateMessageNotificationOptionsNotificationTypeEnum.SILENT,
            _ => null
        };
    }
}
