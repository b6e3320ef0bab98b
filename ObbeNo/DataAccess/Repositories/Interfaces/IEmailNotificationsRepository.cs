using ObbeNo.Common.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IEmailNotificationsRepository
{
    /// <summary>
    /// The project's e-mail notification templates.
    /// </summary>
    IEnumerable<EmailNotificationModel> Get(Guid projectId);

    EmailNotificationModel? GetById(int id);

    /// <summary>
    /// The settings of the template's type as stored (JSON); null when it has none.
    /// </summary>
    string? GetData(int id);

    void Insert(EmailNotificationModel model);

    /// <summary>
    /// Writes the template; a null <paramref name="data"/> keeps the stored settings.
    /// </summary>
    void Update(EmailNotificationModel model, string? data);
}
