/*
 * Stores and reads per-connection auth data rows through stored procedures, running each call
 * through BaseRepository's retry wrapper. Data is passed through StringUtil.EncStr before it is
 * written and through StringUtil.DeStr after it is read. Both use the repository key joined with
 * the entry's connection id; for example, key "k" and connection 7 give "k7". Rows of one
 * connection therefore depend on that connection id as well as the shared key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    public class AuthDataRepository : BaseRepository<AuthDataEntry>, IAuthDataRepository
    {
        /// <summary>
        /// Never null, since the constructor rejects null; every connection id is appended to it to
        /// form the per-row string passed to EncStr and DeStr.
        /// </summary>
        protected readonly string _key;

        public AuthDataRepository(
            string connectionString,
            string key,
            IRetryExecuter retryExecuter)
            : base(connectionString, retryExecuter)
        {
            _key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public AuthDataEntry Get(int connectionId, string identifier)
        {
            // SingleOrDefault in the base class yields null when no row matches, and Dup tolerates
            // null.
            var entry = ExecuteQuerySingle("Pro_AuthData_Read", new { ConnectionId = connectionId, Identifier = identifier });
            Dup(ref entry);
            return entry;
        }

        public IList<AuthDataEntry> GetList(int connectionId)
        {
            // Each row is passed through Dup separately, because every row carries its own
            // connection id for the key.
            return GetList<AuthDataEntry>("Pro_AuthData_Read", new { ConnectionId = connectionId })
                .Select(o => { Dup(ref o); return o; }).ToList();
        }

        public void InsertOrUpdate(AuthDataEntry entry)
        {
            // Replaces Data on the caller's entry object itself, so the entry is changed even
            // though only its Id is assigned from the result.
            Enc(ref entry);
            entry.Id = ExecuteScalar<int>("Pro_AuthData_InsertOrUpdate", new
            {
                ConnectionId = entry.ConnectionId,
                Identifier = entry.Identifier,
                Data = entry.Data
            });
            // Passes the stored form back through DeStr, so the caller's entry ends up in the same
            // form that Get would return.
            Dup(ref entry);
        }

        public void Delete(int connectionId)
        {
            // Uses the same procedure as the overload below, but sends no Identifier.
            Execute("Pro_AuthData_Delete", new
            {
                ConnectionId = connectionId
            });
        }

        public void Delete(int connectionId, string identifier)
        {
            Execute("Pro_AuthData_Delete", new
            {
                ConnectionId = connectionId,
                Identifier = identifier
            });
        }

        /// <summary>
        /// Skips a null entry and null Data alike.
        /// </summary>
        private void Dup(ref AuthDataEntry o)
        {
            if (o?.Data == null) return;
            o.Data = StringUtil.DeStr(o.Data, _key + o.ConnectionId.ToString());
        }

        private void Enc(ref AuthDataEntry o)
        {
            if (o?.Data == null) return;
            o.Data = StringUtil.EncStr(o.Data, _key + o.ConnectionId.ToString());
        }
    }
}
