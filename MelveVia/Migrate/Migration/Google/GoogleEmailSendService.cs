/*
 * Sends a Chilkat email through the Gmail API as the configured admin: the message's MIME bytes
 * are URL-safe base64-encoded into the Raw field, and the send runs with configuration-based
 * retries.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

public class GoogleEmailSendService : IEmailSendService
{
    public void SendEmail(Configuration configuration, Chilkat.Email email)
    {
        var googleServiceFactory = new GoogleServiceFactory(configuration);
        var gmail = googleServiceFactory.Gmail(configuration.GMailAdminName, false);

        var sendRequest = gmail.Users.Messages.Send(new global::Google.Apis.Gmail.v1.Data.Message { Raw = MelveVia.Migrate.Common.StringUtil.UrlSafeBase64Encode(email.GetMimeBinary()) }, configuration.GMailAdminName);
        sendRequest.ExecuteWithRetry(configuration);
    }
}
