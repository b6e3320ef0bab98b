/*
 * Each public method fixes a level and a type and passes everything to one private Publish.
 * Publish reads the current user and the request's configuration id, and serializes the title and
 * message with their arguments. It hands one entry to the notification manager. User-level entries
 * carry the user id, while customer-level ones carry only the customer id. Only the priority
 * overload can set HighPriority.
 */
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.Domain.Localization;

namespace ObbeNo.Domain.Notification;

/// <summary>
/// Builds the notifications of the current request's user and hands them to the notification
/// manager; the batch the request names (if any) is the notification's batch.
/// </summary>
public class NotificationPublisher : INotificationPublisher
{
    private readonly INotificationManager _notificationManager;
    private readonly IUserInfoProvider _userInfoProvider;

    /// <summary>
    /// Missing dependencies fail at construction rather than at the first publish.
    /// </summary>
    public NotificationPublisher(INotificationManager notificationManager, IUserInfoProvider userInfoProvider)
    {
        _notificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public void PublishUserSuccessNotification(string title, string message, object[]? argsTitle = null, object[]? args = null)
    {
        Publish(NotificationLevel.User, NotificationType.Success, title, argsTitle, message, args);
    }

    /// <summary>
    /// This overload has no title arguments; args fill only the message's places.
    /// </summary>
    public void PublishUserWarningNotification(string title, string message, params object[] args)
    {
        Publish(NotificationLevel.User, NotificationType.Warning, title, null, message, args);
    }

    /// <summary>
    /// High priority makes the stored entry pinned and not dismissible. argsTitle still fills the
    /// places of the shared key when it serves as the title.
    /// </summary>
    public void PublishUserWarningNotification(NotificationPriority priority, string message, object[]? args, object[]? argsTitle)
    {
        // The message key stands for the title too.
        Publish(NotificationLevel.User, NotificationType.Warning, message, argsTitle, message, args, highPriority: priority == NotificationPriority.High);
    }

    public void PublishUserErrorNotification(string title, string message, object[]? argsTitle = null, object[]? args = null)
    {
        Publish(NotificationLevel.User, NotificationType.Error, title, argsTitle, message, args);
    }

    /// <summary>
    /// metaType defaults to NotSet, and both argument arrays may be null.
    /// </summary>
    public void PublishCustomerInfoNotification(string title, string message, MetaType metaType = MetaType.NotSet, object[]? argsTitle = null, object[]? args = null)
    {
        Publish(NotificationLevel.Customer, NotificationType.Info, title, argsTitle, message, args, metaType);
    }

    /// <summary>
    /// The params args fill only the message; the title gets no arguments.
    /// </summary>
    public void PublishCustomerSuccessNotification(string title, string message, MetaType metaType = MetaType.NotSet, params object[] args)
    {
        Publish(NotificationLevel.Customer, NotificationType.Success, title, null, message, args, metaType);
    }

    private void Publish(NotificationLevel level, NotificationType type, string title, object[]? argsTitle, string message, object[]? args,
        MetaType metaType = MetaType.NotSet, bool highPriority = false)
    {
        // The user is read at publish time, so the entry belongs to whoever the provider reports
        // for the current call.
        var user = _userInfoProvider.CurrentUser;
        // Guid.Empty customer or configuration ids are stored as null, so a request that names no
        // batch gives an entry without ConfigurationId. Null argument arrays become empty ones
        // before serializing. Date is always UTC.
        _notificationManager.AddNotification(new NotificationEntry
        {
            Level = level,
            UserId = level == NotificationLevel.User ? user.UserId : null,
            CustomerId = user.CustomerId == Guid.Empty ? null : user.CustomerId,
            ConfigurationId = _userInfoProvider.ConfigurationId == Guid.Empty ? null : _userInfoProvider.ConfigurationId,
            Type = (int)type,
            MetaType = (int)metaType,
            HighPriority = highPriority,
            Title = NotificationMessage.Create(title, argsTitle ?? Array.Empty<object>()).Serialize(),
            Message = NotificationMessage.Create(message, args ?? Array.Empty<object>()).Serialize(),
            Date = DateTime.UtcNow
        });
    }
}
