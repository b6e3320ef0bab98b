using System;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for handling email notifications.
    /// </summary>
    public interface IEmailNotificationsService
    {
        /// <summary>
        /// A method for getting email template settings from the DB and for delivering an email.
        /// </summary>
        /// <param name="projectId"></param>
        Task ProjectScheduleSummarySendEmail(Guid projectId);

        /// <summary>
        /// Reloads email template from the DB
        /// </summary>
        /// <param name="id">Template id</param>
        /// <returns></returns>
        Task ReloadEmailTemplate(int id);
    }
}
