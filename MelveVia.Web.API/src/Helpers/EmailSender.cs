/*
 * Satisfies ASP.NET Core Identity's email sender contract for UserEntry without sending anything:
 * each of the three methods ignores its arguments and returns a completed task.
 */
using Microsoft.AspNetCore.Identity;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Helpers
{
    public class EmailSender : IEmailSender<UserEntry>
    {
        public EmailSender()
        {
        }

        public Task SendConfirmationLinkAsync(UserEntry user, string email, string confirmationLink) =>
            Task.CompletedTask;

        public Task SendPasswordResetCodeAsync(UserEntry user, string email, string resetCode) =>
            Task.CompletedTask;

        public Task SendPasswordResetLinkAsync(UserEntry user, string email, string resetLink) =>
            Task.CompletedTask;
    }
}
