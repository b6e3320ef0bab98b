/*
 * Restores one user's backed-up contacts into cloud storage and gathers them under a newly created
 * contact group. Process resets the set of exported ids. In incremental mode it loads the contact
 * ids of earlier failures. It then creates the group before paging through the backup so that each
 * saved contact can be added as a member of it. Each contact gets a new id hashed from its backup
 * id, the restore id and the user id, and each contact failure is recorded on its own without
 * stopping the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Backup.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    /// <summary>
    /// Restores backed up contacts into cloud storage.
    /// </summary>
    public sealed class BackupRestoreContactsExporter : CloudStorageExporter, IBackupRestoreContactExporter
    {
        private static readonly Logger             Logger = LogManager.GetLogger(StringResources.GetString(-1398987922));
        private readonly        IImportMonitor     _importMonitor;
        private readonly        IBackupItemsProvider _backupItemsProvider;
        private readonly        ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;
        private readonly        IFailedItemManager     _failedItemManager;
        private readonly        string             _exportEmailAddress;
        /// <summary>
        /// Set by CreateContactsGroup and read for every contact's group membership, so it stays
        /// null until Process has created the group.
        /// </summary>
        private                 InternalGroup      _restoredContactsGroup;
        private readonly        bool               _isIncrementalMode;
        /// <summary>
        /// Starts empty and is replaced only in incremental mode, where it limits the export to
        /// these ids; a linear Contains check runs against it for each item on a page.
        /// </summary>
        private                 List<string>       _failedItemIds = new List<string>();

        public BackupRestoreContactsExporter(ICloudStorageItemExporterFactory cloudStorageItemExporterFactory, Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, Core.Storage.ICloudStorageService            storageService, IImportMonitor importMonitor, IBackupItemsProvider backupItemsProvider, IFailedItemManager failedItemManager)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Contact)
        {
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(StringResources.GetString(-1398987974));
            _importMonitor                  = importMonitor ?? throw new ArgumentNullException(StringResources.GetString(-1398987983));
            _backupItemsProvider            = backupItemsProvider ?? throw new ArgumentNullException(StringResources.GetString(-1398988028));
            _failedItemManager              = failedItemManager ?? throw new ArgumentNullException(StringResources.GetString(-1398988005));
            // This address, not the import user, is sent as the UserId of every backup page
            // request.
            _exportEmailAddress              = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
            _isIncrementalMode               = _configuration.MigrationType == MigrationType.Incremental;
        }

        /// <summary>
        /// Processes contact items for a migration.
        /// </summary>
        public void Process()
        {
            _userStatistics.UpdateStatus(StringResources.GetString(-1398987958), MigrationState.InProgress);
            // A fresh set per run, so duplicate detection covers only items seen in this call; the
            // finally block clears it again.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                if (_isIncrementalMode)
                {
                    Logger.Trace(StringResources.GetString(-1398985027), _userStatistics.UserId, _userStatistics.UserExportName);
                    // Each failed item's source ids are mapped to a contact id, and entries for
                    // which no contact id is produced (null or empty) are dropped.
                    _failedItemIds = _failedItemManager.GetFailedItems(_configuration, _userStatistics.UserId, MessageType.Contact, _userStatistics.UserExportName)
                        .Select(x =>
                        {
                            BackupFailedItemHelper.GetContactId(x.SourceIds, out string contactId);
                            return contactId;
                        })
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToList();
                    Logger.Trace(StringResources.GetString(-1398987949), _failedItemIds.Count);
                }

                CreateContactsGroup();

                ExportShowBackupItems();
            }
            catch (Exception ex)
            {
                // A stop request also surfaces here as an exception; it is rethrown without an
                // error log so that cancellation is not reported as a failure.
                if (!Controller.Stop)
                {
                    Logger.Error(ex, StringResources.GetString(-1398983229));
                }
                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        /// <summary>
        /// Creates a restored contacts group.
        /// </summary>
        private void CreateContactsGroup()
        {
            // The group name embeds the restore job start time, and the id is hashed from that
            // name. Running the same job again gives the same group id, while a new job gives a
            // new group.
            InternalGroup restoredContactsGroup = new InternalGroup(_configuration, _importUserId)
            {
                Name = CreateContactsGroupName(_configuration.BackupRestoreSettings.ContactLabel, _configuration.BackupRestoreSettings.SourceUserName, _configuration.BackupRestoreSettings.RestoreJobStartTime)
            };
            restoredContactsGroup.Id = CreateContactsGroupId(restoredContactsGroup.Name);
            _restoredContactsGroup = restoredContactsGroup;

            //save the group to the cloud storage
            using (Core.Storage.ICloudStorageItemExporter cloudStorageItemExporter = _cloudStorageItemExporterFactory.BuildCloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, restoredContactsGroup.Id, MessageType.ContactGroup))
            {
                // Saved before any contact is exported, because members created later point at
                // this group's id and name.
                cloudStorageItemExporter.SaveGroup(restoredContactsGroup);
            }
        }

        /// <summary>
        /// Exports show back up items of contacts.
        /// </summary>
        private void ExportShowBackupItems()
        {
            // The same request object is reused across pages; only NextPageToken changes between
            // calls.
            BackupItemsRequest request = new BackupItemsRequest
            {
                Domain   = _configuration.ImportDomain,
                BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
                UserId  = _exportEmailAddress,
                RestoreId = _configuration.BackupRestoreSettings.ContactsRestoreId,
            };

            BackupItemsResponse<BackupContactItem> response;
            do
            {
                // The async provider call is run synchronously, so each page is fetched only after
                // the previous page has been fully exported.
                response = TaskHelper.ExecuteSyncTask(async () => await _backupItemsProvider.GetAsync<BackupContactItem>(request, _configuration.BackupRestoreSettings.ContactsEndpoint));
                // A page with no items exports nothing, but its next page token still advances the
                // request; the loop ends only when the response has no next page token.
                if (response?.Result?.Items?.Any() == true)
                {
                    if (_isIncrementalMode)
                    {
                        // Items on a page that are not in the failed list are skipped entirely and
                        // are not added to the exported-id set.
                        foreach (BackupContactItem backupContactItem in response.Result.Items.Where(x => _failedItemIds.Contains(x.Id)))
                        {
                            ExportShowBackupContact(backupContactItem);
                        }
                    }
                    else
                    {
                        foreach (BackupContactItem backupContactItem in response.Result.Items)
                        {
                            ExportShowBackupContact(backupContactItem);
                        }
                    }

                    // Called once per non-empty page, after all of that page's contacts have been
                    // attempted.
                    _importMonitor.ProcessContacts(_userStatistics, false);
                }

                if (!string.IsNullOrEmpty(response?.Result?.NextPageToken))
                {
                    request.NextPageToken = response.Result.NextPageToken;
                }
            } while (!string.IsNullOrEmpty(response?.Result?.NextPageToken));
        }

        /// <summary>
        /// Exports a show back up contact.
        /// </summary>
        /// <param name="backupContactItem">Information describing the back up contact.</param>
        private void ExportShowBackupContact(BackupContactItem backupContactItem)
        {
            // Thrown before the per-item try block, so it is not recorded as an item error and
            // instead ends the whole run through Process.
            if (Controller.Stop)
            {
                throw new CoreExportException(StringResources.GetString(-1398986716));
            }

            // Created before the try so that the catch block can attach it to the saved error for
            // a later incremental retry.
            FailedItemRetry contactRetry = _failedItemManager.CreateFailedItemRetry(_configuration, _importUserId, backupContactItem.Id, MessageType.Contact, BackupFailedItemHelper.CreateContactDictionary(backupContactItem.Id), _exportUserId);
            try
            {
                // A backup id seen earlier in this run, for example on a later page, is skipped.
                // The id is added before the metadata load, so an item whose metadata is missing
                // still counts as exported.
                if (!_exportedIds.Add(backupContactItem.Id))
                {
                    Logger.Trace(StringResources.GetString(-1398988060), backupContactItem.Id);
                    return;
                }

                // Missing metadata only produces a warning and a return; no item error or retry
                // entry is saved for it.
                InternalContact contact = GetObjectFromMetadata<InternalContact>(backupContactItem.MetadataReference);
                if (contact == null)
                {
                    Logger.Warn(StringResources.GetString(-1398988074), backupContactItem.MetadataReference);
                    return;
                }

                // The backup id is replaced by a hash that is unique per restore and user, so
                // restoring the same backup twice under different restore ids creates separate
                // contacts.
                contact.Id = CreateContactId(contact.Id);
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger, contact.Id);

                using (Core.Storage.ICloudStorageItemExporter cloudStorageItemExporter = _cloudStorageItemExporterFactory.BuildCloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, contact.Id, MessageType.Contact))
                {
                    cloudStorageItemExporter.SaveContact(contact);
                }

                // Links the saved contact to the group created at the start of the run, using the
                // hashed contact id as the member.
                InternalGroupMember contactGroupMember = new InternalGroupMember(_configuration, _importUserId)
                {
                    UserId = _importUserId,
                    GroupId = _restoredContactsGroup.Id,
                    GroupName = _restoredContactsGroup.Name,
                    MemberId = contact.Id,
                };

                if (contactGroupMember.MemberId != null)
                {
                    contactGroupMember.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, StringResources.GetString(-1398988184));
                // The error is stored with its retry record and the method returns normally, so
                // the page loop moves on to the next contact.
                ItemResult.SaveContactError(_configuration, _userStatistics, _importUserId, null, ex, contactRetry);
            }
        }

        /// <summary>
        /// Creates a contact identifier.
        /// </summary>
        /// <param name="resourceId">Identifier for the resource.</param>
        /// <returns>The new contact identifier.</returns>
        private string CreateContactId(string resourceId)
        {
            // For example, backup id "c1", restore id "r9" and user id "u5" are joined with the
            // same resource separator between each part, and the SHA1 of that combined text
            // becomes the contact id.
            return $"{resourceId}{StringResources.GetString(-1398984851)}{_configuration.BackupRestoreSettings.ContactsRestoreId}{StringResources.GetString(-1398984851)}{_userStatistics.UserId}".SHA1();
        }

        /// <summary>
        /// Creates a contact group identifier.
        /// </summary>
        /// <param name="resourceId">Identifier for the resource.</param>
        /// <returns>The new contact group identifier.</returns>
        private string CreateContactsGroupId(string resourceId)
        {
            // Uses the same composition as CreateContactId but hashes the group name instead of a
            // contact id.
            return $"{resourceId}{StringResources.GetString(-1398984851)}{_configuration.BackupRestoreSettings.ContactsRestoreId}{StringResources.GetString(-1398984851)}{_userStatistics.UserId}".SHA1();
        }

        /// <summary>
        /// Creates a contacts group name.
        /// </summary>
        /// <param name="initialTag">The initialTag to process.</param>
        /// <param name="sourceUserName">The source user name.</param>
        /// <param name="datetime">The datetime.</param>
        /// <returns>The new contacts group name.</returns>
        private string CreateContactsGroupName(string initialTag, string sourceUserName, DateTime datetime)
        {
            // The configured contact label takes precedence; the source user name is used only
            // when the label is null or empty.
            string tag = string.IsNullOrEmpty(initialTag) ? sourceUserName : initialTag;

            if (string.IsNullOrEmpty(tag))
            {
                // As a last fallback, an import name containing '@' is cut before the last
                // occurrence of the resource string. Otherwise the import name is used unchanged,
                // which may itself be null or empty.
                tag = !string.IsNullOrEmpty(_userConfiguration.ImportName) && _userConfiguration.ImportName.IndexOf('@') >= 0 ? _userConfiguration.ImportName.Substring(0, _userConfiguration.ImportName.LastIndexOf(StringResources.GetString(-1398986659), StringComparison.Ordinal)) : _userConfiguration.ImportName;
            }

            // The timestamp is formatted by the default DateTime conversion of string
            // interpolation, which depends on the current culture. For example, a tag "Sales"
            // becomes "Sales", then the separator, then the start time text.
            return $"{tag}{StringResources.GetString(-1398984851)}{datetime}";
        }
    }
}
