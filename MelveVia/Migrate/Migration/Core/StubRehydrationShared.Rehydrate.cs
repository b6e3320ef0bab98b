using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    // The rehydration call that the PST and Exchange exporters make for archive stubs: the stub's
    // saveset and archive ids, read from its extended MAPI properties, are sent to the archive
    // service (StubRehyrator), which gives back the full message.
    public static partial class StubRehydrationShared
    {
        /// <summary>
        /// The named properties of a stub that hold its saveset id and archive id, by archive
        /// product, with the property sets they are found in.
        /// </summary>
        private static readonly Dictionary<StubArchiveType, (string SavesetId, string ArchiveId, string[] Guids)> StubReferences = new()
        {
            [StubArchiveType.EV] = ("Saveset ID", "Archive ID", new[] { "D0F41A15-9E91-D111-84E6-0000F877D428" }),
        };

        /// <summary>
        /// Returns the full message of an archive stub from the archive service, or null when it
        /// cannot be had (the stub carries no saveset or archive id, or the service fails), so the
        /// stub as archived is migrated.
        /// </summary>
        public static byte[] RehyrateA2AStub(string userId, string serviceUri, string apiKey, int timeout, int retry,
            IEnumerable<ExtendedMapiProperty> properties, string reference, StubArchiveType archiveType)
        {
            if (properties == null || !StubReferences.TryGetValue(archiveType, out var names))
            {
                Logger.Debug("Item {0} of {1} carries no {2} stub reference", reference, userId, archiveType);
                return null;
            }

            var savesetId = FindA2ARef(properties, names.SavesetId, names.Guids);
            var archiveId = FindA2ARef(properties, names.ArchiveId, names.Guids);
            if (string.IsNullOrEmpty(savesetId) || string.IsNullOrEmpty(archiveId))
            {
                Logger.Debug("Item {0} of {1} is no {2} stub: no saveset or archive id", reference, userId, archiveType);
                return null;
            }

            try
            {
                return StubRehyrator.GetStubMimeBytes(serviceUri, apiKey, timeout, retry, savesetId, archiveId);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Archive stub {0} of {1} ({2}) was not rehydrated through {3}, the archived copy is used", savesetId, userId, reference, serviceUri);
                return null;
            }
        }
    }
}
