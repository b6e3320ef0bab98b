/*
 * Implements a memberless interface; its constructor rejects a null connection factory and keeps
 * nothing.
 */
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.Repositories;

public class LargeFileUploadRepository : ILargeFileUploadRepository
{
    public LargeFileUploadRepository(IConnectionFactory connectionFactory)
    {
        ArgumentNullException.ThrowIfNull(connectionFactory);
    }
}
