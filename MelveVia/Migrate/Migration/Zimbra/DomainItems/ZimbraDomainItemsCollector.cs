/*
 * Gathers every account name in the configured Zimbra domain over SOAP, first users and then
 * resources, and returns the names as a case-insensitive set. A progress event fires after each
 * stage, and cancellation is checked between the stages.
 */
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using NLog;
using ObbeNo.Common.Utils;
using ObbeNo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.Zimbra.DomainItems
{
    public class ZimbraDomainItemsCollector: BaseDomainItemsCollector
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger ();

        public ZimbraDomainItemsCollector(Configuration configuration, CancellationToken token):base(configuration, token)
        {
            
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            //retrieve the list of Zimbra users
            
            DomainItemsResult result = new DomainItemsResult (_configuration.ExportDomain);

            // Builds its own token and service for this scan, passing null as the second token
            // argument.
            ZimbraToken tok = new ZimbraToken (_configuration, null);
            ZimbraService zs = new ZimbraService(tok, _configuration);
            var items = zs.GetAllZimbraUsers (ZimbraSoap.GetSoapUrl(_configuration,_configuration.ZimbraServerAddress), string.Empty, _configuration.ZimbraDomain);
            
            // Cancellation is checked only between the long SOAP calls, not during them.
            _token.ThrowIfCancellationRequested ();
            FireItemsObtainedEvent (items.Count);

            // Now load resources while we are at it. There sometimes are many resource mailboxes, so this
            // could take a while.
            SafeActionUtil.Execute (() => items.AddRange(zs.GetAllZimbraResources(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), string.Empty, _configuration.ZimbraDomain)));

            _token.ThrowIfCancellationRequested ();
            // Reports the running total, users plus any resources that were added, not only the
            // resources.
            FireItemsObtainedEvent (items.Count);

            // Names that differ only by case collapse into one entry, so Users.Count can be
            // smaller than the number of fetched items.
            result.Users = new HashSet<string> (items.Select (s=>s.ExportUserName), StringComparer.OrdinalIgnoreCase);
            
            return result;
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format (MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            _logger.Error (ex, message);
        }
    }
}
