using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A dictionary whose entries are kept in a SQLite table, with a bounded cache in memory;
    /// disposing it releases the table's connection.
    /// </summary>
    public interface IGenericSqliteBackedDictionary<TValue> : IDictionary<string, TValue>, IDisposable
    {
    }
}
