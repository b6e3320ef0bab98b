/*
 * Loads the groups stored for one user under one address book name and writes each group's JSON
 * metadata to cloud storage, recording a result for every group. ProcessGroups sets the status and
 * calls LoadGroups. LoadGroups loads each entry and passes it to SaveNewGroups, which uses
 * UpdateStorage for the upload. A group that cannot be loaded aborts the whole call. A group that
 * fails to save is recorded as a failure and the loop goes on to the next group.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageGroupImporter : CloudStorageImporter
    {
        public CloudStorageGroupImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics,
            CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Groups, typeof(InternalGroup))
        {
        }

        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageGroupImporter");

        public List<InternalGroup> ProcessGroups(InternalAddressBook addressBook)
        {
            Logger.Debug("Initialize Groups for Address Book {0}", addressBook.Name);
            _userStatistics.UpdateStatus("Initializing Groups for Address Book " + addressBook.Name, MigrationState.InProgress);
            // The list holds only groups written in this call. Groups found in migration history
            // and groups that failed to save are left out.
            return LoadGroups(addressBook.Name);
        }

        /// <summary>
        /// Any group that fails to load aborts the whole list with CoreImportException. Failures in
        /// saving are recorded per group and leave it out of the result.
        /// </summary>
        private List<InternalGroup> LoadGroups(string addressBookName)
        {
            InternalGroup item;
            var arguments = new Dictionary<string, object>
            {
                ["userId"] = _userId,
                ["addressBookName"] = addressBookName,
            };
            var itemList = new List<InternalGroup>();

            try
            {
                // Entries are queried by user id and address book name and handled in the order
                // they are returned.
                foreach (TableEntry entry in _dbAccess.GetEntries(arguments, false))
                {
                    item = new InternalGroup(_configuration, _userId);

                    // If a later load fails, the results already recorded for earlier groups stay
                    // in place, but the list built so far is discarded.
                    if (item.Load(entry.Id))
                    {
                        if (SaveNewGroups(item))
                        {
                            itemList.Add(item);
                        }
                    }
                    else
                    {
                        // An entry that cannot be loaded stops the loop here; the catch below
                        // wraps it in CoreImportException.
                        throw new DatabaseException("Group with id " + entry.Id + " could not be loaded");
                    }
                }
            }
            catch (Exception re)
            {
                // Covers failures of the entry query and failed loads. Save errors never reach
                // this catch, because SaveNewGroups handles them.
                var logString = " " + re.Message;
                Logger.Error(re, logString);
                throw new CoreImportException(logString, re);
            }

            return itemList;
        }

        /// <summary>
        /// Returns true only when the upload succeeded and its success result was recorded. If
        /// recording that result throws after the upload, a 500 is recorded and the group is left
        /// out of the list.
        /// </summary>
        private bool SaveNewGroups(InternalGroup group)
        {
            var success = false;

            try
            {
                // A group already in migration history is recorded as 201 and not rewritten; it is
                // also left out of the returned list.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, group.Id))
                {
                    Logger.Debug("=== Email exists dedupe only '{0}'", group.Id);
                    _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(group.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Message already exists", null, null, null) }, MessageType.Group, new[] { new ImportMessageBase(group.Id, 0) }, _userId, false, false, true);
                }
                else
                {
                    UpdateStorage(group);
                    _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(group.Id, ItemResult.RESULT_SUCCESS, "Metadata written", null, null, null) }, MessageType.Group, new[] { new ImportMessageBase(group.Id, 0) }, _userId, false, false, true);
                    success = true;
                }
            }
            catch (Exception re)
            {
                // Errors are recorded as a 500 result rather than thrown, so the remaining groups
                // still run.
                _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(group.Id, ItemResult.RESULT_FAILURE, re.Message, null, null, null) }, MessageType.Group, _userId);
            }

            return success;
        }

        /// <summary>
        /// Uploads the group's JSON metadata to the Json key built for its id. Errors are logged
        /// with the group id and rethrown to SaveNewGroups, which records them as failures.
        /// </summary>
        private void UpdateStorage(InternalGroup group)
        {
            try
            {
                Logger.Debug("=== Write metadata  '{0}'", group.Id);
                // Only the group id and object type carry values. The content fields stay null or
                // empty because a group has no file content.
                CloudStorageContentReferences storageContentReferences = BuildContentReferences(false, group.Id, StorageObjectType.Groups,
                    null, null, string.Empty, StorageFileObjectType.None, null, string.Empty);

                using System.IO.Stream metadataStream = _storageService.GenerateJsonMetaDataStream<InternalGroup>(group, Newtonsoft.Json.Formatting.Indented);
                // Uploads the indented JSON metadata to the Json key built from the group id.
                _storageService.UploadObject(storageContentReferences.Json, metadataStream, false, null);
            }
            catch (Exception re)
            {
                Logger.Error(re, "group Id: {0} Exception occurred", group.Id);
                throw;
            }
        }
    }
}
