/*
 * Imports group members by uploading one JSON metadata object per member of each given group. All
 * members stored for the import user are read from the database once, then filtered in memory per
 * group by an exact GroupId match. Each member's reference comes from BuildContentReferences with
 * no content file and with its GroupId added as extra JSON metadata. A member that fails is logged
 * and rethrown, then recorded as a group import result by the loop, so the remaining members still
 * upload. Members whose GroupId matches none of the groups are never uploaded.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageGroupMemberImporter : CloudStorageImporter
    {
        public CloudStorageGroupMemberImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GroupMembers, typeof(InternalGroupMember)) { }

        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageGroupMemberImporter));

        public void ProcessGroupMembers(List<InternalGroup> groups)
        {
            _logger.Debug(nameof(ProcessGroupMembers));
            _userStatistics.UpdateStatus("GroupMembers", MigrationState.InProgress);

            ProcessInternalGroupMembers(groups);
        }

        private void ProcessInternalGroupMembers(List<InternalGroup> groups)
        {
            // Loading every member before the loop means a single database read however many
            // groups there are; an empty group list still does this read but uploads nothing.
            var members = GetAllInternalGroupMembers();
            foreach (var grp in groups)
            {
                _logger.Debug("Processing members for {0}", grp.Id);
                // string.Equals is an ordinal, case-sensitive match, so a GroupId differing only
                // in case from grp.Id is not picked up.
                foreach (var member in members.Where(m => m.GroupId.Equals(grp.Id)))
                {
                    try
                    {
                        ProcessInternalGroupMember(member);
                    }
                    catch (Exception ex)
                    {
                        // No item id is passed, and the message carries the exception text, so the
                        // record shows the failure reason rather than the member.
                        ItemResult.SaveGroupImportResult(_configuration, _userStatistics, null, _userId, $"Unable to process member. {ex.Message}", ex);
                    }
                }
            }
        }

        private List<InternalGroupMember> GetAllInternalGroupMembers()
        {
            var members = new List<InternalGroupMember>();

            InternalGroupMember member;
            // Entries are selected by the import user name stored under ExportUserKey.
            var filter = new Dictionary<string, object>
            {
                [DbColumn.ExportUserKey] = _userId,
            };

            foreach (var id in _dbAccess.GetEntries(filter, false))
            {
                member = new InternalGroupMember(_configuration, _userId);
                member.Load(id.Id);
                members.Add(member);
            }
            return members;
        }

        private void ProcessInternalGroupMember(InternalGroupMember member)
        {
            try
            {
                _logger.Debug("Creating group-member {0}", member.Id);

                var extraJsonMetadata = new Dictionary<string, string>
                {
                    ["GroupId"] = member.GroupId
                };
                // With hasContent false only the JSON reference is built and its File stays null;
                // no date is passed, and GroupId joins the JSON object's metadata.
                var jsonFile = BuildContentReferences(false, member.Id, StorageObjectType.GroupMembers, null, null, string.Empty, StorageFileObjectType.None, extraJsonMetadata);

                // The stream is disposed as soon as the upload returns or throws.
                using (var jsonStream = _storageService.GenerateJsonMetaDataStream(member, Newtonsoft.Json.Formatting.Indented))
                {
                    _storageService.UploadObject(jsonFile.Json, jsonStream);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Creating group-member {0}", member.Id);
                // Rethrowing lets the caller record an import result for this member.
                throw;
            }
        }
    }
}
