using ObbeNo.Common.Models;
using ObbeNo.Domain.Models.EmailNotifications;
using ObbeNo.Localization;

namespace ObbeNo.Common.Notification;

/// <summary>
/// A project's e-mail notification templates, one of each type, each as the model of its type.
/// </summary>
public interface IEmailNotificationsManager
{
    EmailNotificationModel? Get(int id);

    /// <summary>
    /// The project's templates in type order; a type the project has none of gets a new, disabled,
    /// empty one.
    /// </summary>
    IEnumerable<EmailNotificationModel> Get(Guid projectId);

    void Update(EmailNotificationModel model);

    /// <summary>
    /// Reads the template again, so that the next <see cref="Get(int)"/> sees what was saved.
    /// </summary>
    void ReloadInCache(int id);

    /// <summary>
    /// The place holders a template of the type may use.
    /// </summary>
    IReadOnlyCollection<EmailNotificationParameter> GetParameters(ILocalizationProvider localizationProvider, EmailNotificationType type);
}
