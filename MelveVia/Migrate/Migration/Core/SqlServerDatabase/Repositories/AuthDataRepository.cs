/*
 * Stores per-connection auth entries in SQL Server through stored procedures, keeping the Data
 * field encrypted in the database. Values are encrypted just before they are written and decrypted
 * right after they are read. The cipher key for an entry is the repository key followed by the
 * entry's connection id as text, so each connection gets its own key. InsertOrUpdate changes the
 * caller's object in place, so the caller ends up with plain data and the new Id.
 */
namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Models;

    /// <inheritdoc/>
    public class AuthDataRepository : BaseRepository<AuthDataEntry>, IAuthDataRepository
    {
        /// <summary>
        /// Defines the _key.
        /// </summary>
        protected readonly string _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthDataRepository"/> class.
        /// </summary>
        /// <param name="connectionString">Sql connection string.</param>
        /// <param name="key">Key.</param>
        /// <param name="retryExecuter">Retry executer.</param>
        public AuthDataRepository(string connectionString, string key, IRetryExecuter retryExecuter)
            : base(connectionString, retryExecuter)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        /// <inheritdoc/>
        public AuthDataEntry Get(int connectionId, string identifier)
        {
            // GetList uses the same procedure; adding Identifier narrows the result. The base
            // class's SingleOrDefault gives null when no row matches and throws when several do,
            // and a null result passes through decryption unchanged.
            var entry = ExecuteQuerySingle("MigrateGetAuthDataEntries", new { ConnectionId = connectionId, Identifier = identifier });
            DecryptAuthDataEntryData(ref entry);

            return entry;
        }

        /// <inheritdoc/>
        public IList<AuthDataEntry> GetList(int connectionId)
        {
            var entries = GetList<AuthDataEntry>("MigrateGetAuthDataEntries", new { ConnectionId = connectionId })
                .Select(e => DecryptAuthDataEntryData(e))
                .ToList();

            return entries;
        }

        /// <inheritdoc/>
        public void InsertOrUpdate(AuthDataEntry entry)
        {
            EncryptAuthDataEntryData(ref entry);
            // The entry's Data is encrypted at this point; it is decrypted again on the next line,
            // so the caller's object does not keep the stored form.
            entry.Id = ExecuteScalar<int>("MigrateInsertOrUpdateAuthDataEntry", new { entry.ConnectionId, entry.Identifier, entry.Data });
            DecryptAuthDataEntryData(ref entry);
        }

        /// <inheritdoc/>
        public void Delete(int connectionId)
        {
            Execute("MigrateDeleteAuthDataEntry", new { ConnectionId = connectionId });
        }

        /// <inheritdoc/>
        public void Delete(int connectionId, string identifier)
        {
            Execute("MigrateDeleteAuthDataEntry", new { ConnectionId = connectionId, Identifier = identifier });
        }

        /// <summary>
        /// Decrypts the data for a given auth entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private void DecryptAuthDataEntryData(ref AuthDataEntry entry)
        {
            if (entry?.Data != null)
            {
                // For example, key "abc" and connection id 7 give the cipher key "abc7";
                // encryption builds the key the same way, so the two steps match.
                entry.Data = StringUtil.DeStr(entry.Data, _key + entry.ConnectionId.ToString());
            }
        }

        /// <summary>
        /// Encrypts the data for a given auth entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private void EncryptAuthDataEntryData(ref AuthDataEntry entry)
        {
            if (entry?.Data != null)
            {
                entry.Data = StringUtil.EncStr(entry.Data, _key + entry.ConnectionId.ToString());
            }
        }

        /// <summary>
        /// Decrypts in place and returns the same instance, so the overload fits inside a Select.
        /// </summary>
        private AuthDataEntry DecryptAuthDataEntryData(AuthDataEntry entry)
        {
            DecryptAuthDataEntryData(ref entry);
            return entry;
        }
    }
}
