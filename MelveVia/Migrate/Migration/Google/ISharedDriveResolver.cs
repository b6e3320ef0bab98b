/*
 * Resolves a shared drive from either its id or its name, with a flag that marks export use.
 */
using Google.Apis.Drive.v2.Data;

namespace MelveVia.Migrate.Migration.Google;

public interface ISharedDriveResolver
{
    Drive Resolve(string sharedDriveIdOrName, bool export);
}
