namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The database settings one DbContext reads, taken from its DbContextInitializeParams.
    /// </summary>
    public class DbContextSettings
    {
        private readonly DbContextInitializeParams _params;

        public DbContextSettings(DbContextInitializeParams initializeParams)
        {
            _params = initializeParams;
        }

        /// <summary>
        /// The application's database, named after the configuration's application name.
        /// </summary>
        public string GetDatabaseName()
        {
            return _params.DatabaseName;
        }

        /// <summary>
        /// The database shared by every application of the import domain.
        /// </summary>
        public string GetDomainDatabase()
        {
            return _params.DomainDatabase;
        }

        public string GetSqlConnectionString()
        {
            return _params.SqlConnectionString;
        }

        /// <summary>
        /// The central tables live in the domain database, so they are used only when there is one.
        /// </summary>
        public bool IsCentralDatabaseEnabled()
        {
            return !string.IsNullOrEmpty(_params.DomainDatabase);
        }

        public bool IsHybridDb()
        {
            return _params.UseHybridDb;
        }
    }
}
