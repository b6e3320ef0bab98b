/*
 * Builds an orphaned document processor bound to one user's configuration, import monitor,
 * statistics and id, with separate database accessors for internal documents and for export item
 * results.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments;

public interface IOrphanedDocumentProcessorFactory
{
    IOrphanedDocumentProcessor GetProcessor(
        Configuration configuration,
        UserConfiguration user,
        IImportMonitor importMonitor,
        IUserStatistics statistics, string userId,
        IDbAccess dbAccessInternalDocument, IDbAccess dbAccessItemResultExport);
}
