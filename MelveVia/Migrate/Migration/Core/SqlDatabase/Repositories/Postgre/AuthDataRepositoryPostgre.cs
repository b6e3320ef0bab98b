/*
 * Stores and reads auth data rows per connection through database functions, keeping Data in a
 * transformed form in storage. Writes pass Data through StringUtil.EncStr before the insert call,
 * and reads pass it through StringUtil.DeStr. Both use the constructor key joined with the entry's
 * ConnectionId, so the same key and connection id are needed on both sides.
 */
namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre
{
    using Common;
    using Interfaces;
    using Models;
    using System.Collections.Generic;
    using System.Linq;

    public class AuthDataRepositoryPostgre : BaseRepositoryPostgre<AuthDataEntry>, IAuthDataRepository
    {
        /// <summary>
        /// Base part of the per-entry key; ProtectData and UnprotectData append the entry's
        /// ConnectionId to it.
        /// </summary>
        private readonly string _protectKey;

        public AuthDataRepositoryPostgre(string connectionString, string key, IRetryExecuter retryExecuter)
            : base(connectionString, retryExecuter)
        {
            ThrowIf.Argument.IsEmpty(key, nameof(key));

            _protectKey = key;
        }

        public AuthDataEntry Get(int connectionId, string identifier)
        {
            ThrowIf.Argument.IsEmpty(identifier, nameof(identifier));

            // The base class returns null when no row matches, and UnprotectData lets null
            // through.
            var result = ExecuteFunctionSingle("melvevia.get_auth_datas", new { p_connection_id = connectionId, p_identifier = identifier });
            UnprotectData(ref result);

            return result;
        }

        public IList<AuthDataEntry> GetList(int connectionId)
        {
            return GetListFunction<AuthDataEntry>("melvevia.get_auth_datas", new { p_connection_id = connectionId }).Select(Unprotect).ToList();
        }

        public void InsertOrUpdate(AuthDataEntry entry)
        {
            ThrowIf.Argument.IsNull(entry, nameof(entry));

            // Data is changed in place on the caller's object and restored after the insert, so
            // the caller gets readable Data plus the new Id; if the insert throws, Data stays
            // transformed.
            ProtectData(ref entry);
            entry.Id = ExecuteFunctionScalar<int>("melvevia.insert_auth_data", new { p_connection_id = entry.ConnectionId, p_identifier = entry.Identifier, p_data = entry.Data });
            UnprotectData(ref entry);
        }

        public void Delete(int connectionId)
        {
            ExecuteFunction("melvevia.delete_auth_datas", new { p_connection_id = connectionId });
        }

        public void Delete(int connectionId, string identifier)
        {
            ThrowIf.Argument.IsNull(identifier, nameof(identifier));

            ExecuteFunction("melvevia.delete_auth_datas", new { p_connection_id = connectionId, p_identifier = identifier });
        }

        private void UnprotectData(ref AuthDataEntry entry)
        {
            // Null entries and null Data pass unchanged; the key is the stored key followed by the
            // decimal ConnectionId, so id 7 appends "7".
            if (entry?.Data != null)
            {
                entry.Data = StringUtil.DeStr(entry.Data, _protectKey + entry.ConnectionId.ToString());
            }
        }

        private void ProtectData(ref AuthDataEntry entry)
        {
            if (entry?.Data != null)
            {
                entry.Data = StringUtil.EncStr(entry.Data, _protectKey + entry.ConnectionId.ToString());
            }
        }

        private AuthDataEntry Unprotect(AuthDataEntry entry)
        {
            UnprotectData(ref entry);
            return entry;
        }
    }
}
