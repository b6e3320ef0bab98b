using ObbeNo.Common.Notification;

namespace ObbeNo.Domain.Notification;

/// <summary>
/// Publishes portal notifications: "User" ones to the current user, "Customer" ones to every user
/// of the current user's customer. Titles and messages are localization keys or texts with
/// {0}-style places that the arguments fill.
/// </summary>
public interface INotificationPublisher
{
    void PublishUserSuccessNotification(string title, string message, object[]? argsTitle = null, object[]? args = null);

    void PublishUserWarningNotification(string title, string message, params object[] args);

    void PublishUserWarningNotification(NotificationPriority priority, string message, object[]? args, object[]? argsTitle);

    void PublishUserErrorNotification(string title, string message, object[]? argsTitle = null, object[]? args = null);

    void PublishCustomerInfoNotification(string title, string message, MetaType metaType = MetaType.NotSet, object[]? argsTitle = null, object[]? args = null);

    void PublishCustomerSuccessNotification(string title, string message, MetaType metaType = MetaType.NotSet, params object[] args);
}
