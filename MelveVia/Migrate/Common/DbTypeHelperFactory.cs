/*
 * Hands out one cached IDbTypeHelper per kind of database, creating the SQLite or PostgreSQL
 * helper on first request under a lock so that concurrent callers share the same instance. Any
 * other kind gets no entry, so the final lookup throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Common;

public class DbTypeHelperFactory
{
    private static readonly Dictionary<CmtDbType, IDbTypeHelper> _helpers = new Dictionary<CmtDbType, IDbTypeHelper>();
    private static readonly object _helpersLock = new object();

    public static IDbTypeHelper Get(CmtDbType type)
    {
        lock (_helpersLock)
        {
            if (_helpers.ContainsKey(type))
                return _helpers[type];

            switch (type) {
                case CmtDbType.Sqlite:
                    _helpers[type] = new SqliteTypeHelper();
                    break;
                case CmtDbType.Postgre:
                    _helpers[type] = new SqlPostgreTypeHelper();
                    break;
            }

            return _helpers[type];
        }
    }
}
