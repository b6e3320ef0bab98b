using System;
using System.Collections.Generic;
using System.Threading;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Groups
{
    /// <summary>
    /// The common part of the platforms' group exporters: a platform reads its groups; exporting a
    /// group user reads the group of the user's export name, hands it to the import monitor and
    /// records the result.
    /// </summary>
    public abstract class BaseGroupExporterHelper : IGroupsExporterHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(BaseGroupExporterHelper));

        protected readonly Configuration _configuration;

        protected BaseGroupExporterHelper(Configuration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public abstract IEnumerable<InternalSystemGroup> GetGroups(CancellationToken? cancellationToken = null);

        public abstract InternalSystemGroup GetGroup(string groupId);

        /// <summary>
        /// A group that can't be found or read, or that the monitor fails to take, is recorded as a
        /// failed group export.
        /// </summary>
        public virtual void ProcessGroup(IUserStatistics statistics, UserConfiguration user, IImportMonitor monitor)
        {
            var itemId = user.ExportName;
            try
            {
                var group = GetGroup(user.ExportName) ?? throw new InvalidOperationException($"Group {user.ExportName} was not found");
                itemId = string.IsNullOrEmpty(group.Id) ? itemId : group.Id;
                group.ImportId = user.ImportName;
                monitor?.ProcessGroup(group, statistics);
                ItemResult.SaveGroupExportResult(_configuration, statistics, itemId, user.ImportName, $"Group {group.Name}", null, ItemResult.RESULT_SUCCESS);
                statistics.GroupExportSuccess++;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Exporting group {0} failed: {1}", user.ExportName, ex.Message);
                statistics.GroupExportFailure++;
                ItemResult.SaveGroupExportResult(_configuration, statistics, itemId, user.ImportName, $"Group {user.ExportName}", ex, ItemResult.RESULT_FAILURE);
            }
        }
    }
}
