using MelveVia.Grpc.Common.Interfaces;

namespace ObbeNo.MasterService.EmailNotifications;

/// <summary>
/// The primary's e-mail notifications. Sending them is not written: the summary mail and the mail
/// templates have no source in the repository.
/// </summary>
public class EmailNotificationsService : IEmailNotificationsService
{
    public Task ProjectScheduleSummarySendEmail(Guid projectId) =>
        throw new NotSupportedException("The project schedule summary e-mail is not written.");

    public Task ReloadEmailTemplate(int id) =>
        throw new NotSupportedException("E-mail templates are not written.");
}
