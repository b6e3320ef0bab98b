/*
 * Auth data entries keyed by connection id and identifier. The repository can get one entry, list
 * the entries of a connection, insert or update an entry, and delete one entry or those of a whole
 * connection.
 */
using Dapper;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    public interface IAuthDataRepository
    {
        AuthDataEntry Get(int connectionId, string identifier);

        IList<AuthDataEntry> GetList(int connectionId);

        void InsertOrUpdate(AuthDataEntry entry);

        void Delete(int connectionId);

        void Delete(int connectionId, string identifier);
    }
}
