/*
 * Declares building an IBoxServiceReader for a given configuration and user.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box.Interface;

public interface IBoxServiceReaderFactory
{
    IBoxServiceReader Create(Configuration configuration, string userId, string userEmail);
}
