using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    // The rehydration call that the PST and Exchange exporters make for archive stubs. The
    // recovered source lacks it, and the archive service's protocol is in no file of this
    // repository, so this is a plain stand-in (see README): it answers "no content", which both
    // callers treat as "rehydration not used" and migrate the archived copy itself.
    public static partial class StubRehydrationShared
    {
        /// <summary>
        /// Returns the full message of an archive stub from the archive service, or null when it
        /// cannot be had; here always null, so the stub as archived is migrated.
        /// </summary>
        public static byte[] RehyrateA2AStub(string userId, string serviceUri, string apiKey, int timeout, int retry,
            IEnumerable<ExtendedMapiProperty> properties, string reference, StubArchiveType archiveType)
        {
            Logger.Debug("Archive stub of {0} ({1}): rehydration through {2} is not available, the archived copy is used",
                userId, archiveType, serviceUri);
            return null;
        }
    }
}
