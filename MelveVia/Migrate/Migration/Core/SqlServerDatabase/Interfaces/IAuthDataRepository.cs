namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Interfaces
{
    using System.Collections.Generic;
    using MelveVia.Migrate.Migration.Core.SqlServerDatabase.Models;

    /// <summary>
    /// Defines a auth data repository.
    /// </summary>
    public interface IAuthDataRepository
    {
        /// <summary>
        /// Gets a single entry (by identfier) for a given connection.
        /// </summary>
        /// <param name="connectionId">Connection ID.</param>
        /// <param name="identifier">Identifier.</param>
        /// <returns>Auth data entry.</returns>
        AuthDataEntry Get(int connectionId, string identifier);

        /// <summary>
        /// Gets all auth entries for a given connection.
        /// </summary>
        /// <param name="connectionId">Connection ID.</param>
        /// <returns>List of auth entries.</returns>
        IList<AuthDataEntry> GetList(int connectionId);

        /// <summary>
        /// Persists an entry into the database.
        /// </summary>
        /// <param name="entry">Auth data entry.</param>
        void InsertOrUpdate(AuthDataEntry entry);

        /// <summary>
        /// Deletes all entries for a given connection.
        /// </summary>
        /// <param name="connectionId">Connection ID.</param>
        void Delete(int connectionId);

        /// <summary>
        /// Deletes an entry for a given connection.
        /// </summary>
        /// <param name="connectionId">Connection ID.</param>
        /// <param name="identifier">Identifier.</param>
        void Delete(int connectionId, string identifier);
    }
}
