/*
 * Exports group members by listing the metadata objects under each prefix that the storage service
 * builds for the export user, domain and object type, and handing each listed batch to a callback.
 * Each listed object is loaded as an InternalGroupMember, its GroupId is rebuilt to carry the user
 * id, and it is saved. Every item checks the shared Controller.Stop flag and throws to abort the
 * listing. Members that fail to load or have no Id are logged and skipped, while a failed save is
 * recorded as a group export result and the run goes on.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using HybridSet = MelveVia.Migrate.Common.HybridSet<string>;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageGroupMemberExporter : CloudStorageExporter
    {
        public CloudStorageGroupMemberExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GroupMembers) { }

        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageGroupMemberExporter));

        public void ProcessGroupMembers()
        {
            _userStatistics.UpdateStatus("GroupMembers", MigrationState.InProgress);
            _logger.Info("Exporting GroupMembers");

            _exportedIds = new HybridSet(true);
            try
            {
                // One listing runs per prefix, and each batch it returns is passed straight to the
                // private overload, so there can be several callbacks per prefix.
                foreach (var prefix in _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType))
                {
                    _storageService.ListObjects(prefix, metaBlobs => ProcessGroupMembers(metaBlobs));
                }
            }
            catch (Exception ex)
            {
                // If the listing was cancelled, suppress the error logging
                if (!Controller.Stop)
                {
                    _logger.Error(ex, nameof(ProcessGroupMembers));
                }
                // The exception is rethrown even after a stop, so cancellation still reaches the
                // caller; only the error log is skipped in that case.
                throw;
            }
        }

        private void ProcessGroupMembers(List<InternalCloudStorageObject> objects)
        {
            foreach (var inst in objects)
            {
                ProcessGroupMember(inst);
            }
        }

        private void ProcessGroupMember(InternalCloudStorageObject objInst)
        {
            if (Controller.Stop)
            {
                // Throwing from inside the listing callback is how a stop ends ListObjects and the
                // prefix loop; the public method then sees Controller.Stop set and does not log
                // it.
                throw new Exception("GroupMember exporter cancelled");
            }

            var groupMember = GetObjectFromMetadata<InternalGroupMember>(objInst.Id);

            if (groupMember == null)
            {
                _logger.Warn("Unable to process group member: {0}", objInst.Url);
                return;
            }

            if (string.IsNullOrEmpty(groupMember.Id))
            {
                _logger.Warn("Unable to process group member. Id is empty.");
                return;
            }

            _logger.Debug($"GroupMember Id='{groupMember.Id}'");

            try
            {
                // StringUtil.TrimFromEnd is given the export user id suffix, and the result is
                // rebuilt with BuildIdWithUserId before Save persists the member.
                var groupId = StringUtil.TrimFromEnd(groupMember.GroupId, _exportUserIdSuffix);
                groupMember.GroupId = BuildIdWithUserId(groupId);
                groupMember.Save();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Could not fetch group member {groupMember.Id}");
                // The failure is recorded under the member's Id for the import user, and the next
                // object is still processed.
                ItemResult.SaveGroupExportResult(_configuration, _userStatistics, groupMember.Id, _userConfiguration.ImportName,
                    "6ECA814C-FDFC-4F79-8F53-DFEA874A1A8A", ex);
            }
        }
    }
}
