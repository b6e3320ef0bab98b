/*
 * Creates a new OrphanedDocumentProcessor on each call, passing every argument through unchanged,
 * so each processor has its own root-folder flag and caches.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments {
    public class OrphanedDocumentProcessorFactory : IOrphanedDocumentProcessorFactory {
        public IOrphanedDocumentProcessor GetProcessor(Configuration configuration, UserConfiguration user, IImportMonitor importMonitor,
            IUserStatistics statistics, string userId, IDbAccess dbAccessInternalDocument, IDbAccess dbAccessItemResultExport) {
            return new OrphanedDocumentProcessor(configuration, user, importMonitor, statistics, userId, dbAccessInternalDocument,
                dbAccessItemResultExport);
        }
    }
}
