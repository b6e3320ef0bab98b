/*
 * Builds a fresh DestinationFolderProcessor on every call from the given configuration, user,
 * monitor and statistics. Nothing is cached, so each processor keeps its own once-only state.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.DestinationFolderProcessor
{
	/// <summary>
	/// Factory for creating destination folder processors
	/// </summary>
	public class DestinationFolderProcessorFactory : IDestinationFolderProcessorFactory
	{
		public IDestinationFolderProcessor GetProcessor(Configuration configuration, UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics)
		{
			return new DestinationFolderProcessor(configuration, user, monitor, statistics);
		}
	}
}
