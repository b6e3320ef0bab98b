/*
 * Builds a destination folder processor for one user, tied to the configuration, the import
 * monitor and that user's statistics.
 */
namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public interface IDestinationFolderProcessorFactory
    {
        IDestinationFolderProcessor GetProcessor(Configuration configuration, UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics);
    }
}
