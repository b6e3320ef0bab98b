using MimeKit;
using ObbeNo.Common.Models;

namespace ObbeNo.MasterService.EmailNotifications;

/// <summary>
/// Makes the mail of an e-mail notification template.
/// </summary>
public interface IEmailBuilder
{
    /// <summary>
    /// The template's subject and body with each place holder <c>{{ name }}</c> replaced by its
    /// value, to the template's addresses.
    /// </summary>
    MimeMessage Build(EmailNotificationModel template, IReadOnlyDictionary<string, string> values);
}
