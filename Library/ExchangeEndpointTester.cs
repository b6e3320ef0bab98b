/*
 * Checks that an authenticated Exchange service can reach a user's mailbox by reading that user's
 * Inbox folder. Any exception counts as a failed test; it is logged at Warn with the user id,
 * service URL and message, and false is returned instead of rethrowing.
 */
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;
using System;

internal sealed class ExchangeEndpointTester : IEndpointTester
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #region Interface Functions

    public bool TestConnection(IAuthenticatedService service, ExchangeServiceResolverArgs args)
    {
        try
        {
            var targetFolder = new StandardFolderId(StandardFolder.Inbox, new Mailbox(args.UserEmail));
            service.GetFolder(targetFolder);
            return true;
        }
        catch (Exception e)
        {
            Logger.Warn("{Id} {URL} - {Message}", args.UserId, service.Url, e.Message);
            return false;
        }
    }

    #endregion
}
