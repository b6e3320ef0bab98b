using System.Collections.Generic;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Stand-in for the call both archive-stub readers make (024's Exchange item mapper, 034's PST
    /// exporter). No copy of the class in the repository holds it, and the rehydration service's
    /// protocol is not in the repository either; it returns null, which both callers take as "not
    /// rehydrated" and keep the stub message as stored. The other half is 034's partial class.
    /// </summary>
    public static partial class StubRehydrationShared
    {
        /// <param name="customReference">the PST exporter's own archive reference, or the Exchange item class</param>
        public static byte[] RehyrateA2AStub(string email, string uri, string apiKey, int timeout, int retry,
            IEnumerable<ExtendedMapiProperty> properties, string customReference, StubArchiveType archiveType)
        {
            LogManager.GetLogger(nameof(StubRehydrationShared)).Debug(
                "Archive stub of {0} not rehydrated ({1} at {2}): the service call is not in this build", email, archiveType, uri);
            return null;
        }
    }
}
