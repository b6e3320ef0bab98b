/*
 * Builds a Zimbra mail discovery service for one user. GetEmailDiscoveryService first creates a
 * ZimbraService from a token for the user. It then uses that service to look up exactly one
 * matching account or resource, derive the REST endpoint, request the SOAP URL and load the
 * mailbox folders. Only folders the loader allows to be migrated are kept, and the same
 * ZimbraService is handed to the new discovery service, which later uses it to fetch messages. A
 * failed lookup or folder load surfaces as a ZimbraEnvironmentScanException before any service is
 * built.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System;
using System.Linq;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Zimbra.EnvironmentScan.Email;

namespace MelveVia.Migrate.Migration.Zimbra.EnvironmentScan
{
    public class ZimbraMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        /// <summary>
        /// Looks up the user's account and folders before building the service, so a lookup failure
        /// fails the whole call and no service is returned.
        /// </summary>
        public IEmailDiscoveryService GetEmailDiscoveryService(
            Configuration configuration,
            ItemToScan user,
            IUserErrorTracker userErrorTracker,
            CancellationToken cancellationToken)
        {
            // The export user name drives the token, the account lookup and the REST endpoint
            // path.
            var userName = user.ExportUserName;
            
            // The service must exist first because folder loading calls it; the same instance is
            // then shared with the returned discovery service.
            var zimbraService = CreateZimbraService(configuration, userName);
            var folders = ConstructZimbraFolders(configuration, userName, user.ExportType, cancellationToken, zimbraService);
            
            return new ZimbraMailDiscoveryService(
                user,
                zimbraService,
                folders,
                configuration,
                userErrorTracker);
        }
        
        private static ZimbraService CreateZimbraService(
            Configuration configuration,
            string userName)
        {
            var token = new ZimbraToken(configuration, userName);
            return new ZimbraService(token, configuration);
        }
        
        private static List<ZimbraFolder> ConstructZimbraFolders(
            Configuration configuration,
            string userName,
            string exportType,
            CancellationToken cancellationToken,
            ZimbraService zimbraService)
        {
            var loader = CreateFolderLoader(
                configuration,
                userName,
                exportType,
                zimbraService,
                cancellationToken);
            
            // Only folders that the loader allows to be migrated are passed to the scan.
            return loader.GetMailFolders().Where(loader.IsMigrationAllowed).ToList();
        }

        private static ZimbraFolderLoader CreateFolderLoader(
            Configuration configuration,
            string userName,
            string exportType,
            ZimbraService zimbraService,
            CancellationToken cancellationToken)
        {
            // Cancellation is checked before the account lookup and again before the SOAP request;
            // folder loading itself runs without a check.
            cancellationToken.ThrowIfCancellationRequested();

            // "User" and "Mailbox" are looked up as accounts; every other export type is looked up
            // as a resource.
            List<ZimbraUser> accounts = exportType == "User" || exportType == "Mailbox"
                ? zimbraService.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), userName)
                : zimbraService.GetResource(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), userName);

            // No match, or more than one match, stops the scan for this user.
            if (accounts.Count != 1)
            {
                // Thrown outside the try block, so it reaches the caller directly rather than
                // being wrapped below.
                throw new ZimbraEnvironmentScanException($"Expected one account for '{userName}' of type '{exportType}'.");
            }

            var account = accounts[0];
            // With a direct mailbox connection, the host is the server stored on the account;
            // otherwise it is the configured server address. The HTTPS setting decides the
            // protocol flag.
            var restUrl = ZimbraRestClient.GetZimbraRestEndpoint(
                configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.Https),
                configuration.ZimbraDirectMailboxConnection ? account.Server : configuration.ZimbraServerAddress,
                configuration.ZimbraRESTPort,
                userName);

            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A null or empty SOAP URL raises ZimbraExporterException, which the catch below
                // wraps like any other failure here.
                var soapUrl = zimbraService.RequestSoapUrl(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));
                if (string.IsNullOrEmpty(soapUrl))
                {
                    throw new ZimbraExporterException("Could not determine the SOAP URL of the mailbox server.");
                }

                // The loader is created with the REST URL but reads the folders through the SOAP
                // URL.
                var loader = new ZimbraFolderLoader(configuration, restUrl);
                loader.LoadFolders(soapUrl);
                return loader;
            }
            catch (Exception exc)
            {
                // Every failure inside the try, including a failed SOAP request, reaches the
                // caller as ZimbraEnvironmentScanException with the original error as its inner
                // exception.
                throw new ZimbraEnvironmentScanException("Failed to load the mailbox folders.", exc);
            }
        }
    }
}
