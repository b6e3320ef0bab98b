using System;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    /// <summary>
    /// Builds the reader, schema helper and collector for a configuration.
    /// </summary>
    public interface ITotalStatisticsFactory
    {
        ITotalStatisticsReader GetReader(Guid configurationId);
        ITotalStatisticsSchemaHelper GetSchemaHelper(Guid configurationId);
        /// <summary>
        /// The id argument selects a run and is optional.
        /// </summary>
        ITotalStatisticsCollector GetCollector(Guid configurationId, Guid? id = null);

        /// <summary>
        /// Gets a collector that can write X365→X365 linked-server data to a specific target database.
        /// For non-X365 exports or null importDomain, behaves identically to GetCollector(configId, id).
        /// </summary>
        /// <param name="configurationId">Configuration ID.</param>
        /// <param name="importDomain">Target import domain for X365→X365 user enumeration.</param>
        /// <param name="id">Run ID.</param>
        ITotalStatisticsCollector GetCollector(Guid configurationId, string importDomain, Guid? id = null);
    }
}
