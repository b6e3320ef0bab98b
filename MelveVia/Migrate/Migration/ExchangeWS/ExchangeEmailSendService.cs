/*
 * Sends an Email through Exchange Web Services. It builds a user importer from the admin name and
 * password in the configuration, wraps the email's MIME bytes in a Message, and sends it with that
 * importer's service.
 */
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using Chilkat;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public class ExchangeEmailSendService : IEmailSendService
    {
        public void SendEmail(
            Configuration configuration, Email email)
        {
            var service = new ExchangeWsUserImporter(
                configuration,
                "migrambsender@obmelor.com",
                adminName: configuration.ExchangeWsAdminName,
                adminPassword: configuration.ExchangeWsAdminPassword,
                sourceUserName: configuration.ExchangeWsAdminName,
                sourceUserPassword: configuration.ExchangeWsAdminPassword,
                sourceUserType: null,
                userMap: null
            );

            // The whole message goes out as its full MIME content rather than being rebuilt field
            // by field.
            var mime = email.GetMimeBinary();
            Message message = new Message(new MimeContent(mime));
            service.GetExchangeService().Service.Send(message);
        }
    }
}
