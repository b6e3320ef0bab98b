/*
 * Reads total statistics, optionally for a given id.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    public interface ITotalStatisticsReader
    {
        TotalStatistics Get(Guid? id = null);
    }
}
