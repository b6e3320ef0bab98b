/*
 * Collects the Scalix user list for a migration readiness check. A ScalixService built from the
 * configuration queries all users, and their export names go into a case-insensitive set. The
 * count of that set is reported through the items-obtained event and is used with the domain to
 * format the success message. Errors are written to this class's own logger.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Localization = ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.Scalix.DomainItems
{
    /// <summary>
    /// Scalix-specific implementation of domain items collector.
    /// Collects users using XML API calls.
    /// </summary>
    public class ScalixDomainItemsCollector: BaseDomainItemsCollector
    {
        #region Constructor
        
        public ScalixDomainItemsCollector(Configuration configuration, System.Threading.CancellationToken token)
            : base(configuration, token)
        {
        }
        
        #endregion

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        #region Base class override
        
        protected override DomainItemsResult ObtainDomainItems()
        {
            DomainItemsResult domainItems = new DomainItemsResult(_configuration.ExportDomain);
            ScalixService service = new ScalixService(_configuration);
            
            // Get list of basic users
            var basicUsers = service.GetAllScalixUsers();
            // The token is not handed to GetAllScalixUsers, so cancellation is noticed here only
            // after every query has returned.
            _token.ThrowIfCancellationRequested();
            
            // Convert to HashSet of usernames
            domainItems.Users = new HashSet<string>(
                basicUsers.Select(u => u.ExportUserName), 
                StringComparer.OrdinalIgnoreCase);
            
            // Report items obtained
            FireItemsObtainedEvent(domainItems.Users.Count);
            
            return domainItems;
        }
        
        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            return string.Format(
                Localization.MigrationReadinessTests.SourceData_Success, 
                domainItems.Domain, 
                domainItems.Users.Count);
        }
        
        protected override void LogError(Exception ex, string message)
        {
            _logger.Error(ex, message);
        }
        
        #endregion
    }
}
