/*
 * Creates, checks, connection-tests and removes the database, and removes its cache files.
 */
namespace MelveVia.Migrate.Common
{
    public interface IDbSchemaSaver
    {
        void RemoveDatabase(bool forceRemoteDbRemove);
        void RemoveCacheFiles();
        void CreateDatabase();
        bool DatabaseExists();
        bool TestConnection();
    }
}
