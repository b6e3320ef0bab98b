/*
 * Tests whether a SQL Server connection string can open a connection, remembering strings that
 * succeeded in a process-wide list so later checks skip the round trip. CheckConnection runs the
 * same test and throws instead of returning false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace MelveVia.Migrate.Common.Database
{
    public static class SqlConnectionVerifier
    {
        /// <summary>
        /// Holds the original, unmodified strings that opened once; entries are never removed.
        /// </summary>
        private static readonly List<string> _knownConnectionStrings = new List<string>();

        /// <summary>
        /// Simple method to verify if can connect to DB.
        /// </summary>
        public static bool Verify(string connectionString, int timeout = 15)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException("connectionString");

            // A hit returns true without connecting, whatever timeout is passed.
            if (_knownConnectionStrings.Contains(connectionString))
            {
                return true;
            }

            bool ret = true;

            System.Data.Common.DbConnectionStringBuilder builder;

            try
            {
                builder = new SqlConnectionStringBuilder(connectionString);
            }
            catch (FormatException)
            {
                return false;
            }

            builder["Connect Timeout"] = timeout;
            // Blanking the catalog connects to the login's default database, so success shows the
            // server and credentials work, not that the named database exists.
            builder["Initial Catalog"] = string.Empty;
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    _knownConnectionStrings.Add(connectionString);
                }
                catch (SqlException)
                {
                    // Only SqlException becomes false; other exceptions from Open propagate.
                    ret = false;
                }
            }
            return ret;
        }

        public static void CheckConnection(string connectionString, int timeout = 15)
        {
            if (false == Verify(connectionString, timeout))
                throw new InvalidOperationException("Unable to connect to database with current connection string.");
        }
    }
}
