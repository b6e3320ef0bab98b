/*
 * Row shape for rolling performance data; each PgName attribute maps a property to a same-named
 * PostgreSQL field when Npgsql reads or writes it.
 */
using NpgsqlTypes;

namespace MelveVia.Migrate.Migration.Core.MigrationStats;

public class RollingPerformanceStatistics
{
    [PgName("StatDate")]
    public DateTime StatDate { get; set; }

    [PgName("Count")]
    public long Count { get; set; }

    [PgName("Size")]
    public long Size { get; set; }
}
