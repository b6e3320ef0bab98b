using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IIdleConnectionRepository
{
    /// <summary>
    /// The idle connections to the main database.
    /// </summary>
    List<IdleConnectionInfoEntry> GetIdleConnections();
}
