using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The listening half: the queue's messages (decrypted with their job's key where the storage
    /// encrypts them) are routed to job tracking and result processing.
    /// </summary>
    public partial class AzureMessageQueueMonitor
    {
        private void MonitorDestinationMigrationQueueOnPolling(List<string> messages)
        {
            var migrationApiMessages = messages
                .Select(message => AzureMessageFileHelper.GetMessage(_configurationResolver, message, GetJobKey))
                .Where(message => message != null)
                .OrderBy(message => message.Time)
                .ToList();

            MigrationProgressEventRouter.RouteEvents(migrationApiMessages, _jobManager, _resultsProcessor);
        }
    }
}
