/*
 * Recalculates total statistics for a nullable id.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    public interface ITotalStatisticsRepository
    {
        void RecalculateTotalStatistics(Guid? id);
    }
}
