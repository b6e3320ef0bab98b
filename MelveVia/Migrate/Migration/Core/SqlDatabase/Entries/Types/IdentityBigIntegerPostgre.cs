using NpgsqlTypes;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Entries.Types;

/// <summary>
///     Identity return copaitle  to Postgresql
/// </summary>
public class IdentityBigIntegerPostgre
{
    /// <summary>
    /// Receives the bigint identity returned on insert; PgName maps it to the column "Id".
    /// </summary>
    private long _id;

    [PgName("Id")]
    public long Id
    {
        get => _id;
        set => _id = value;
    }
}
