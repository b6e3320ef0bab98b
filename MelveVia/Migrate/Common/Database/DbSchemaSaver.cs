/*
 * Manages an IDbSchemaSaver's SQLite database file. It tests that a connection opens, checks
 * whether the file named by the connection string's data source exists, creates that file empty,
 * and removes an application's cached SQLite files through SqliteCacheCleaner. The connection type
 * T is instantiated only so its runtime type can be checked. Any type other than SQLiteConnection
 * makes DatabaseExists and CreateDatabase throw DatabaseException. RemoveDatabase calls
 * DatabaseExists first, so it throws for such a type too.
 */
using MelveVia.Grpc.Common;
using Dapper;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace MelveVia.Migrate.Common.Database
{
    public class DbSchemaSaver<T, U> : IDbSchemaSaver where T : IDbConnection, new() where U : IDbCommand, new()
    {

        private readonly string _databaseName;
        private readonly string _connectionString;
        private readonly FolderContext _folderContext;
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DbSchemaSaver");

        public DbSchemaSaver(string connectionString, string databaseName, FolderContext folderContext)
        {
            _databaseName = databaseName;
            _connectionString = connectionString;
            _folderContext = folderContext;
        }

        /// <summary>
        /// Returns true or throws: Open raises the error for a bad connection string or an
        /// unreachable database, and the using block closes the connection again.
        /// </summary>
        public bool TestConnection()
        {

            using (IDbConnection dbconnection = new T())
            {
                dbconnection.ConnectionString = _connectionString;
                //calling open will verify if connection valid
                dbconnection.Open();
            }

            return true;
        }

        public bool DatabaseExists()
        {
            using (IDbConnection dbconnection = new T())
            {
                if (dbconnection is SQLiteConnection)
                {
                    string fileName = GetSQLiteFileFromConnectionString(_connectionString);

                    // False when the connection string has no data source entry, so CreateDatabase
                    // then creates nothing either.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return false;
                    }
                    return File.Exists(fileName);
                }

                throw new DatabaseException("Invalid database type");
            }
        }


        public void RemoveDatabase(bool forceRemoteDbRemove)
        {
            // Only cache files are deleted here, and nothing is touched when the database file is
            // absent.
            if (!DatabaseExists())
            {
                return;
            }

            using (IDbConnection dbconnection = new T())
            {
                if (dbconnection is SQLiteConnection)
                {
                    RemoveCacheFiles();
                }
            }
        }

        public void RemoveCacheFiles()
        {
            SqliteCacheCleaner.RemoveCacheFiles(_databaseName, _folderContext);
        }

        public void CreateDatabase()
        {
            if (DatabaseExists())
            {
                return;
            }

            // The connection is built only so its type can be tested, and the finally block
            // disposes it.
            IDbConnection dbconnection = new T { ConnectionString = _connectionString };
            try
            {
                if (dbconnection is SQLiteConnection)
                {
                    string fileName = GetSQLiteFileFromConnectionString(_connectionString);

                    //create schema or file if not exists
                    if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                    {
                        // Creates a zero-length file, which SQLite opens as a new empty database.
                        using (File.Create(fileName))
                        {
                            //nothing to do here
                        }
                    }
                }
                else
                {
                    throw new DatabaseException("Invalid database type");
                }
            }
            finally
            {
                if (dbconnection != null)
                {
                    dbconnection.Dispose();
                }

            }
        }


        /// <summary>
        /// Returns null when the parsed connection string has no "data source" entry. Otherwise the
        /// entry's value is resolved to a file path by DbBase.GetSqliteDataSourceFileLocation.
        /// </summary>
        private static string GetSQLiteFileFromConnectionString(string connectionString)
        {
            if (ConnectionStringHelper.Get(connectionString).TryGetValue("data source", out string filePath))
            {
                return DbBase.GetSqliteDataSourceFileLocation(filePath);
            }
            return null;
        }
    }
}
