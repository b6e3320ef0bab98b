/*
 * Creates an IBoxServiceReader for a user, passing the configured export admin email and leaving
 * test-connection mode off.
 */
namespace MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Core;
using Interface;

public class BoxServiceReaderFactory : IBoxServiceReaderFactory
{
    public IBoxServiceReader Create(Configuration configuration, string userId, string userEmail)
    {
        return new BoxServiceReader(configuration, userId, userEmail, configuration.BoxAdminEmailExport);
    }
}
