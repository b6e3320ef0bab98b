/*
 * Turns a stored list entry into the read-only shape a user's list shows. It also turns a stored
 * title or message back into a NotificationMessage. Text that begins with '{' is read as a
 * serialized message; any other text, or JSON that fails to parse, becomes a message whose key is
 * the text itself.
 */
using System.Text.Json;
using ObbeNo.Common.Notification;
using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.Localization;
using ObbeNo.Localization;

namespace ObbeNo.Domain.Models.Notification;

/// <summary>
/// A stored notification: a high-priority one stays pinned and cannot be dismissed.
/// </summary>
public class Notification : INotification
{
    public Notification(NotificationListEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        Id = entry.Id;
        // The title is parsed here, while Message keeps the stored serialized form.
        Title = entry.Title.ToNotificationMessage();
        Message = entry.Message;
        Type = (NotificationType)entry.Type;
        MetaType = (MetaType)entry.MetaType;
        Date = entry.Date;
        UserId = entry.UserId;
        // A missing user name becomes empty, so UserName is never null.
        UserName = entry.UserName ?? string.Empty;
        ConfigurationId = entry.ConfigurationId;
        // Both flags come from HighPriority, so IsPinned and IsDismissible are always opposite.
        IsPinned = entry.HighPriority;
        IsDismissible = !entry.HighPriority;
    }

    public long Id { get; }
    public NotificationMessage Title { get; }
    public string Message { get; }
    public NotificationType Type { get; }
    public MetaType MetaType { get; }
    public DateTime Date { get; }
    public Guid? UserId { get; }
    public string UserName { get; }
    public Guid? ConfigurationId { get; }
    public bool IsPinned { get; }
    public bool IsDismissible { get; }
    /// <summary>
    /// Each entry built here stands for one notification.
    /// </summary>
    public int Count { get; } = 1;
}

public static class NotificationMessageExtensions
{
    /// <summary>
    /// A stored message (a serialized <see cref="NotificationMessage"/>), localized; a plain text
    /// is taken as its own key.
    /// </summary>
    public static string LocalizeNotificationMessage(this string message, ILocalizationProvider localizationProvider)
        => message.ToNotificationMessage().Localize(localizationProvider);

    internal static NotificationMessage ToNotificationMessage(this string? stored)
    {
        // Only text whose first non-blank character is '{' is tried as JSON: "  {...}" is parsed,
        // while "Saved" skips the parser.
        if (!string.IsNullOrEmpty(stored) && stored.TrimStart().StartsWith('{'))
        {
            try
            {
                // A JSON literal null deserializes to null, and the raw text then becomes the key.
                // Malformed JSON is caught and falls through to the same plain-text path.
                return JsonSerializer.Deserialize<NotificationMessage>(stored) ?? NotificationMessage.Create(stored);
            }
            catch (JsonException)
            {
            }
        }

        // A null stored value gives a message with an empty key.
        return NotificationMessage.Create(stored ?? string.Empty);
    }
}
