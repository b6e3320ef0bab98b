/*
 * Turns one user's scanned email items into a single saved statistics record, stores each item's
 * folders or labels as rows, and records scan errors. The constructor opens two database accessors
 * from the creator, one for error rows and one for folder rows, both under the configuration's
 * application name. Append goes through the item store once, adding counts, sizes and the date
 * range into an EmailScanStatisticsEntity. It bulk-inserts folder rows item by item, then copies
 * mailbox details from the user, saves the entity and disposes the store. TrackError writes one
 * error row per call.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models;
using System;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email
{
    public class EmailStatsAggregator : IEmailStatsAggregator
    {
        private readonly Configuration _configuration;
        private readonly IDbAccess _emailScanErrorsDb;
        private readonly IDbAccess _emailScanFolderDb;
        public EmailStatsAggregator(Configuration configuration, IDbAccessCreator dbAccessCreator)
        {
            ThrowIf.Argument.IsNull(dbAccessCreator, nameof(dbAccessCreator));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            var application = _configuration.ApplicationName;
            _emailScanErrorsDb = dbAccessCreator.Create(configuration, typeof(EmailScanErrorEntity), application, true, false);
            _emailScanFolderDb = dbAccessCreator.Create(configuration, typeof(EmailScanFolderEntity), application, true, false);
        }



        public void Append(ItemToScan user, IGenericSqliteBackedDictionary<EmailScanItem> items)
        {
            // A null store returns early, so no statistics row is saved for this user.
            if (items == null)
            {
                return;
            }

            // Statistics are keyed by the user's item key as a string, alongside the export user
            // name.
            var userStatistics = new EmailScanStatisticsEntity(_configuration, user.ItemKey.ToString(), user.ExportUserName);

            foreach (var item in items)
            {
                userStatistics.TotalEmails++;
                userStatistics.Archived += item.Value.IsArchived ? 1 : 0;
                userStatistics.Encrypted += item.Value.IsEncrypted ? 1 : 0;

                // Update NewestItem as the Emails
                if (item.Value?.Date > (userStatistics.NewestItem ?? DateTime.MinValue))
                {
                    userStatistics.NewestItem = item.Value.Date;
                }

                // Update OldestItem as the Emails
                if (item.Value?.Date < (userStatistics.OldestItem ?? DateTime.MaxValue))
                {
                    userStatistics.OldestItem = item.Value.Date;
                }

                userStatistics.TotalSize += item.Value.Size;
                userStatistics.AttachmentsSize += item.Value.AttachmentsSize;
                if (item.Value?.FoldersOrLabels != null)
                {
                    // Any item with at least one folder or label entry adds one to this counter,
                    // whatever the count.
                    if (item.Value?.FoldersOrLabels.Count > 0)
                    {
                        userStatistics.MultipleLabelsOrFolders++;
                    }

                    // Each folder becomes a row tied to the user's item key and is converted to a
                    // dictionary for BulkInsert. A folder that appears on several items is
                    // inserted once per item.
                    var folders = item.Value.FoldersOrLabels
                        .Select(c => new EmailScanFolderEntity
                        {
                            Id = c.Key,
                            Name = c.Name,
                            IsReserved = c.IsReserved,
                            IsShared = c.IsShared,
                            IsSubFolderOfInbox = c.IsSubFolderOfInbox,
                            UserId = user.ItemKey.ToString()
                        })
                        .Select(c => c.AsDictionary())
                        .ToList();

                    _emailScanFolderDb.BulkInsert(folders);
                }
            }

            // Mailbox details come from the user object, which the orchestrator fills only when
            // additional information is requested; otherwise they keep whatever the user already
            // held.
            userStatistics.MailboxType = user.MailboxType;
            userStatistics.HasArchiveMailbox = user.HasArchiveMailbox;
            userStatistics.Save();

            // The store is disposed here, so callers must not read it after Append returns.
            items.Dispose();
        }

        public void TrackError(ItemToScan item, string errorMessage, bool userLevelError)
        {
            // Error rows carry the export user name as UserId, whereas statistics and folder rows
            // use the item key. Each row gets a fresh Guid id, so repeated errors never overwrite
            // each other.
            var entity = new EmailScanErrorEntity
            {
                Id = Guid.NewGuid().ToString(),
                Message = errorMessage,
                UserId = item.ExportUserName,
                ScanType = ScanType.Mail,
                UserLevelError = userLevelError
            };

            _emailScanErrorsDb.Save(entity);
        }
    }
}
