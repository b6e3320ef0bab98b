/*
 * Group export operations: enumerate groups with an optional cancellation token, fetch one group
 * by id, and process a group for a user using statistics and an import monitor.
 */
using Microsoft.Graph;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System.Collections.Generic;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.Groups
{
    public interface IGroupsExporterHelper
    {
        IEnumerable<InternalSystemGroup> GetGroups(CancellationToken? cancellationToken = null);
        InternalSystemGroup GetGroup(string groupId);
        void ProcessGroup(IUserStatistics statistics, UserConfiguration user, IImportMonitor monitor);
    }
}
