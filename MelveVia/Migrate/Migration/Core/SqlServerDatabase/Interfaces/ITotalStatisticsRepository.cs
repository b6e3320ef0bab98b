namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces
{
    using System;

    /// <summary>
    /// Defines a environment overview total statistics repository.
    /// </summary>
    public interface ITotalStatisticsRepository
    {
        /// <summary>
        /// Recalculates total statistics row identified by the ID.
        /// </summary>
        /// <param name="id">Total statistics row unique ID. If NULL then all environment records would be recalculated.</param>
        void RecalculateTotalStatistics(Guid? id);
    }
}
