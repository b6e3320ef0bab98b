/*
 * Finds a connection's file, null when absent, and deletes files by id.
 */
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IPlatformConnectionFileRepository
{
    PlatformConnectionFileEntry? GetConnectionFileByConnectionId(int connectionId, string instanceId);

    void Delete(int id);
}
