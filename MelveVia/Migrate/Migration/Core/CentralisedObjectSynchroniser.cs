using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// As this class is leveraged in the distribution services, this could not live solely on the master object as the path of execution
    /// was drastically different depedning on how this class is called.
    /// </summary>
    public static class CentralisedObjectSynchroniser
    {
        /// <summary>
        /// Syncrhonisation that relates to single call, usually triggered at the end of the execution.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="userIds"></param>
        /// <param name="final">Used to determine whether this do not check the Framework level flag this is only for single call triggering</param>
        public static void SynchroniseData(Configuration config, IEnumerable<string> userIds, bool final = false)
        {
            // Only Google Vault matters are synchronised; every other platform does nothing.
            if (config.MigrationPlatform == MigrationPlatformExport.GoogleVault)
            {
                CentralisedObjectManager<InternalMatter>.SendObjectsToCentralStorage(config, userIds, final);
            }
            
        }
    }
}
