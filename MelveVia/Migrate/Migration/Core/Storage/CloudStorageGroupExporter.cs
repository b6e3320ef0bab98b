/*
 * Exports group metadata from cloud storage for one export user. ProcessGroups resets the set of
 * exported ids, builds metadata prefixes from the user, domain and group object type, and lists
 * each prefix. Each page of objects is passed to ProcessGroupObject, which loads the group,
 * qualifies its id with the user id, drops repeats and saves the group through a
 * CloudStorageItemExporter.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageGroupExporter : CloudStorageExporter
    {
        public CloudStorageGroupExporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics userStatistics, CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Groups)
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageGroupExporter");

        public void ProcessGroups()
        {
            _userStatistics.UpdateStatus("Initializing", MigrationState.InProgress);

            Logger.Info("Iterate through Exchange groups");

            // A fresh set on each call, so ids from an earlier run do not suppress groups in this
            // one.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                var prefixList = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);

                foreach (string prefix in prefixList)
                {
                    _storageService.ListObjects(prefix, ProcessGroupPage, true);
                }
            }
            catch (Exception e)
            {
                // The error is logged only when the run was not stopped, but it is rethrown either
                // way.
                if (!Controller.Stop)
                {
                    Logger.Error(e, "Error when calling ListFilesAsync");
                }

                throw;
            }
        }

        private void ProcessGroupPage(List<InternalCloudStorageObject> objectList)
        {
            foreach (InternalCloudStorageObject csObject in objectList)
            {
                ProcessGroupObject(csObject);
            }
        }

        private void ProcessGroupObject(InternalCloudStorageObject csObject)
        {
            if (Controller.Stop)
            {
                throw new Exception("Abort");
            }

            InternalGroup group = GetObjectFromMetadata<InternalGroup>(csObject.Id);

            if (group == null)
            {
                Logger.Warn("Skipped null group: {0}", csObject.Url);
                return;
            }

            if (string.IsNullOrEmpty(group.Id))
            {
                Logger.Warn("Skipping unidentified group");
                return;
            }

            var id = BuildIdWithUserId(group.Id);

            // Add returns false for an id already exported, so a group found under more than one
            // prefix is saved once.
            if (!_exportedIds.Add(id))
            {
                return;
            }

            // Assigned only after the duplicate check, so the saved group carries the
            // user-qualified id.
            group.Id = id;

            using CloudStorageItemExporter itemExporter = new(_configuration, _userConfiguration, _userStatistics,
                group.Id, MessageType.Group);
            itemExporter.SaveGroup(group);
        }
    }
}
