using ObbeNo.Common.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IEmailNotificationsRepository
{
    /// <summary>
    /// The project's e-mail notification templates.
    /// </summary>
    IEnumerable<EmailNotificationModel> Get(Guid projectId);
}
