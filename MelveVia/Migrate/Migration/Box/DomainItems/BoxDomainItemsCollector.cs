namespace MelveVia.Migrate.Migration.Box.DomainItems;

using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using NLog;
using ObbeNo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

/// <summary>
/// BoxDomainItemsCollector class
/// </summary>
/// <seealso cref="MelveVia.Migrate.Migration.Core.DomainItems.BaseDomainItemsCollector" />
public class BoxDomainItemsCollector : BaseDomainItemsCollector
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BoxDomainItemsCollector"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="token">The token.</param>
    public BoxDomainItemsCollector(Configuration configuration, CancellationToken token)
        : base(configuration, token)
    {
    }

    private static readonly Logger _logger = LogManager.GetLogger("BoxDomainItemsCollector");
    /// <summary>
    /// Obtains the domain items.
    /// </summary>
    /// <returns></returns>
    protected override DomainItemsResult ObtainDomainItems()
    {
        // Lists users for the readiness check under the export domain and the export admin.
        DomainItemsResult result = new DomainItemsResult(_configuration.ExportDomain);
        // Only the id and login fields are requested, which is all the user list below needs.
        var boxAdminService = new BoxAdminService(_configuration, "id,login", string.Empty, _configuration.BoxAdminEmailExport);
        // Case-insensitive set, so names that differ only by case count as one user.
        result.Users = new HashSet<string>(boxAdminService
                .GetUserList()
                .Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
        // Cancellation is checked after the whole list is fetched, not during paging.
        _token.ThrowIfCancellationRequested();
        FireItemsObtainedEvent(result.Users.Count);

        _logger.Debug("Obtained Users: {UserDomainDestails}", result);
        return result;
    }

    /// <summary>
    /// Formats the result message.
    /// </summary>
    /// <param name="domainItems">The domain items.</param>
    /// <returns></returns>
    protected override string FormatResultMessage(DomainItemsResult domainItems)
    {
        // The message shows the domain and the number of distinct users.
        return string.Format(MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
    }

    /// <summary>
    /// Logs the error.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="message">The message.</param>
    protected override void LogError(Exception ex, string message)
    {
        _logger.Error(ex, message);
    }
}
