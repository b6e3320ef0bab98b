/*
 * Instance wrapper over the static DbAccessFactory, so code can depend on IDbAccessCreator and be
 * handed another implementation. Each overload forwards its arguments unchanged, and the
 * configuration-based and DbContext overloads go through the factory's cache.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core
{
    public class DbAccessCreator : IDbAccessCreator
    {
        public IDbAccess Create(Configuration configuration, Type type, bool inheritedMembers ,bool forceNonLocal = false)
        {
            return DbAccessFactory.Create(configuration, type, inheritedMembers, forceNonLocal);
        }

        public IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceNonLocal = false)
        {
            return DbAccessFactory.Create(configuration, type, userId, inheritedMembers, forceNonLocal);
        }

        public IDbAccess Create(DbContext dbContext, bool cache = true)
        {
            return DbAccessFactory.Create(dbContext, cache);
        }

        public IDbAccess Create(Configuration configuration, Type type, string userId, bool inheritedMembers, bool forceNonLocal, bool ignoreCase)
        {
            return DbAccessFactory.Create(configuration, type, userId, inheritedMembers, forceNonLocal, ignoreCase);
        }

        /// <summary>
        /// Goes to BuildDbAccess, which builds a new object on each call without touching the
        /// factory's cache. Local maps to SQLite and any other provider maps to PostgreSQL.
        /// </summary>
        public IDbAccess Create(DatabaseProvider databaseProvider, string connectionString, string databaseName, Type type, bool inheritedMembers, bool ignoreCase = false)
        {
            return DbAccessFactory.BuildDbAccess(databaseProvider, connectionString, databaseName, type, inheritedMembers, ignoreCase);
        }

        /// <summary>
        /// Reads through the migration item repository that the program registers.
        /// </summary>
        public ObbeNo.Common.IExportUserDbClient CreateUserService()
        {
            // Builds a new client on each call, on the repository resolved from the DI container
            // at that moment.
            return new ObbeNo.Common.ExportUserDbClient(MelveVia.Migrate.Common.DI.DIProvider.Resolve<ObbeNo.DataAccess.Repositories.Interfaces.IMigrationItemRepository>());
        }
    }
}
