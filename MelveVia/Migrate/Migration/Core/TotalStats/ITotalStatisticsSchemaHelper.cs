/*
 * Recreates, checks or clears the total statistics schema.
 */
using Dapper;
using System.Data.SqlClient;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    public interface ITotalStatisticsSchemaHelper
    {
        void Recreate();
        void CheckSchema();
        void Clear();
    }
}
