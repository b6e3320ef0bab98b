using MelveVia.Migrate.Common;

namespace ObbeNo.DataAccess.Models;

public static class GuardExtensions
{
    /// <summary>
    /// Returns the entry read from the database, or throws a <see cref="DatabaseException"/> naming
    /// the error when there is none.
    /// </summary>
    public static T Guard<T>(this T? entry, DbErrors error)
        where T : class
    {
        return entry ?? throw new DatabaseException($"{typeof(T).Name}: {error}");
    }
}
