/*
 * Factory for database access objects. Most overloads build one from a configuration and a record
 * type, optionally scoped to a user id. Their flags cover inherited members, forcing a non-local
 * store and ignoreCase. Other overloads take an existing DbContext, or an explicit provider,
 * connection string and database name.
 */
using MelveVia.Migrate.Common;
using System;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public interface IDbAccessCreator
    {
        IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers, bool forceNonLocal = false);
        IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers = true, bool forceNonLocal = false);
        IDbAccess Create(DbContext dbContext, bool cache = true);
        IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceNonLocal, bool ignoreCase);
        IDbAccess Create(DatabaseProvider databaseProvider, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false);

        /// <summary>
        /// A client of the main database's migration items (the environment scan's items).
        /// </summary>
        ObbeNo.Common.IExportUserDbClient CreateUserService();
    }
}
