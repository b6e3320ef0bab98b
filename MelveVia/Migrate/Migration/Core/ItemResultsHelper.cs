/*
 * Turns batch results from an import into stored ItemResultImport records, history entries and
 * per-type statistics counters. ProcessResults drives the flow. It builds a record for each
 * result, fills its details from local storage when the batch gives none, and sorts it by code
 * into success, retry (503) or failure. Successes write history and are removed from the pending
 * store. The ShouldCount helpers decide which codes change counters. Separate helpers log results,
 * record document id mappings and add message sizes to the statistics.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using static MelveVia.Migrate.Common.ThrowIf;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Migration.Core.MaaS.Models;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ItemResultsHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("[ItemResultsHelper]");

        /// <summary>
        /// Short overload with no source items. Without items, no item is matched, history size is
        /// 0 and no size stats are added. Only the import success counters move, because
        /// incrementImportedItem is true.
        /// </summary>
        public static List<string> ProcessResults(Configuration configuration, IDbAccess dbAccess, IUserStatistics statistics,
            BatchResult[] results, MessageType messageType, string userId)
        {
            return ProcessResults(configuration, dbAccess, statistics, results, messageType, null, userId, false, false, true);
        }

        /// <summary>
        /// Returns the ids of results with code 503 so the caller can resend them. Every other
        /// result is saved and counted here. The three flags only affect the Document,
        /// DocumentFolder and LinkParser counters, and the exported-size stats for Appointment,
        /// Task and Document.
        /// </summary>
        public static List<string> ProcessResults(Configuration configuration, IDbAccess dbAccess, IUserStatistics statistics, 
            IEnumerable<BatchResult> results, MessageType messageType, IEnumerable<IImportMessage> items, string userId, bool incrementExportedSize = false, 
            bool incrementExportedItem = false, bool incrementImportedItem = true)
        {
            ItemResultImport itemResult;
            List<string> ids = new List<string>();

            foreach (var result in results)
            {
                LogInternal(result);

                // Details come from ExtraDetail when present. Otherwise GetResultDetails loads the
                // item from local storage, which happens for every result, including 503 retries.
                itemResult = new ItemResultImport(configuration, userId)
                {
                    Id = result.Id,
                    Code = result.Code,
                    Reason = result.Reason,
                    DetailedType = messageType.ToString(),
                    UserId = userId,
                    Details = string.IsNullOrEmpty(result.ExtraDetail) ? GetResultDetails(configuration, result.Id, userId, messageType) : result.ExtraDetail,
                    FailedItem = result.FailedItem
                };

                IImportMessage item = null;

                // Only these types look up their source item. For Contact, Group and the rest,
                // item stays null, so the history size is 0.
                switch (messageType)
                {
                    case MessageType.Mail:
                    case MessageType.Appointment:
                    case MessageType.Task:
                    case MessageType.Document:
                    case MessageType.ChatMessage:
                    case MessageType.DocumentFolder:
                    case MessageType.GoogleChatAttachment:
                    case MessageType.LinkParser:
                        // Items are matched by comparing their Guid with the result Id. The first
                        // match wins.
                        item = items?.FirstOrDefault(c => result.Id == c.Guid);
                        break;
                }

                var deleteRecord = false;
                // Stays null for 503 retries, so no counter is touched for them.
                bool? success = null;

                // An "already exists" result counts as a success, so it is saved, written to
                // history and removed, the same as a fresh import.
                if (result.Code == ItemResult.RESULT_SUCCESS_EXISTS || result.Code == ItemResult.RESULT_SUCCESS)
                {
                    deleteRecord = true;
                    if (messageType != MessageType.LinkParser) // do not save history results for link parsers
                    {
                        // The history size comes from the matched item, or 0 if there is none. The
                        // raw result code is kept, so history still tells the two success codes
                        // apart.
                        DIProvider.Resolve<IMigrationHistoryWorkerManager>().SaveHistoryResult(configuration, itemResult.UserId, itemResult.Id, result.Hash, messageType,
                            (item?.MessageSize).GetValueOrDefault(), result.Code);
                    }
                    itemResult.Save(true);
                    success = true;
                }
                else if (result.Code == 503)
                {
                    Logger.Debug("Batch item retry");
                    ids.Add(result.Id);
                }
                else
                {
                    // Any other code, for example 500, is saved as a failed result and raises the
                    // failure counter for its message type.
                    Logger.Warn("Failed item detected: {0}, {1}", result.Id, result.Reason);
                    itemResult.FailedItem = result.FailedItem;

                    itemResult.Save(true);
                    success = false;
                }

                // A message type with no case in the switch below still gets its result saved and,
                // on success, deleted; it just changes no counter.
                if(success != null)
                {
                    if(success.Value)
                    {
                        switch (messageType)
                        {
                            // The imported size is added only for Exchange web-service imports.
                            // The exported size is added only when the caller asks for it.
                            case MessageType.Appointment:
                                if(configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                }

                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }

                                statistics.AppointmentImportSuccess++;

                                break;

                            case MessageType.Contact:
                                statistics.ContactImportSuccess++;
                                break;

                            case MessageType.Group:
                                statistics.GroupImportSuccess++;
                                break;

                            case MessageType.GroupMember:
                                statistics.GroupMemberImportSuccess++;
                                break;

                            // Chat messages always add their imported size, whatever the flags.
                            case MessageType.ChatMessage:
                                SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                statistics.ChatMessageImportSuccess++;
                                break;

                            case MessageType.Other:
                                statistics.OtherImportSuccess++;
                                break;

                            case MessageType.Note:
                                statistics.NoteImportSuccess++;
                                break;

                            case MessageType.Task:
                                if (configuration.IsExchangeWsImport())
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                }

                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }

                                statistics.TaskImportSuccess++;

                                break;

                            // Documents always add their imported size. With the default flags
                            // (import on, export off), only DocumentImportSuccess goes up.
                            case MessageType.Document:
                                SaveMessageSizeStats(configuration, statistics, items, result.Id, true);

                                if (incrementExportedSize)
                                {
                                    SaveMessageSizeStats(configuration, statistics, items, result.Id, false);
                                }

                                if (incrementImportedItem)
                                {
                                    statistics.DocumentImportSuccess++;
                                }

                                if (incrementExportedItem)
                                {
                                    statistics.DocumentExportSuccess++;
                                }

                                break;

                            case MessageType.DocumentFolder:
                                if (incrementImportedItem)
                                {
                                    statistics.DocumentFolderImportSuccess++;
                                }

                                if (incrementExportedItem)
                                {
                                    statistics.DocumentFolderExportSuccess++;
                                }

                                break;

                            case MessageType.LinkParser:
                                if (incrementImportedItem)
                                {
                                    statistics.LinkParserImportSuccess++;
                                }

                                if (incrementExportedItem)
                                {
                                    statistics.LinkParserExportSuccess++;
                                }

                                break;

                            // Under a CoopRestore job, an "already exists" mail adds neither size
                            // nor count. It was still written to history and will still be
                            // deleted.
                            case MessageType.Mail:
                                if (!ShouldCountMailImport(configuration.MaasSettings?.JobType, result.Code))
                                {
                                    break;
                                }

                                SaveMessageSizeStats(configuration, statistics, items, result.Id, true);
                                statistics.EmailImportSuccess++;
                                break;

                            case MessageType.SiteMetadata:
                                statistics.SiteMetadataImportSuccess++;
                                break;

                            case MessageType.GoogleSpace:
                                statistics.GoogleSpaceImportSuccess++;
                                break;

                            case MessageType.GoogleChatAttachment:
                                statistics.ChatAttachmentImportSuccess++;
                                break;
                        }
                    }
                    else
                    {
                        // Failures raise only the import failure counter, whatever the increment
                        // flags say.
                        switch (messageType)
                        {
                            case MessageType.Appointment:
                                statistics.AppointmentImportFailure++;
                                break;

                            case MessageType.Contact:
                                statistics.ContactImportFailure++;
                                break;

                            case MessageType.Group:
                                statistics.GroupImportFailure++;
                                break;

                            case MessageType.GroupMember:
                                statistics.GroupMemberImportFailure++;
                                break;

                            case MessageType.ChatMessage:
                                statistics.ChatMessageImportFailure++;
                                break;

                            case MessageType.Other:
                                statistics.OtherImportFailure++;
                                break;

                            case MessageType.Task:
                                statistics.TaskImportFailure++;
                                break;

                            case MessageType.Note:
                                statistics.NoteImportFailure++;
                                break;

                            case MessageType.Document:
                                statistics.DocumentImportFailure++;
                                break;
                            
                            case MessageType.DocumentFolder:
                                statistics.DocumentFolderImportFailure++;
                                break;
                            
                            case MessageType.LinkParser:
                                statistics.LinkParserImportFailure++;
                                break;
                            case MessageType.Mail:
                                statistics.EmailImportFailure++;
                                break;

                            case MessageType.SiteMetadata:
                                statistics.SiteMetadataImportFailure++;
                                break;

                            case MessageType.GoogleSpace:
                                statistics.GoogleSpaceImportFailure++;
                                break;

                            case MessageType.GoogleChatAttachment:
                                statistics.ChatAttachmentImportFailure++;
                                break;
                        }
                    }
                }

                // Only successes are removed from the pending store. Failures and retries stay in
                // it. A null dbAccess skips removal.
                if (deleteRecord && dbAccess != null)
                {
                    dbAccess.Delete(result.Id);
                }
            }

            if (ids.Count > 0)
            {
                Logger.Warn("{0} id(s) are due to be retried", ids.Count);
            }

            return ids;
        }

        /// <summary>
        /// Returns false only for the one pair CoopRestore plus RESULT_SUCCESS_EXISTS. A null job
        /// type always counts.
        /// </summary>
        public static bool ShouldCountMailImport(MigrationJobType? jobType, int resultCode)
        {
            return jobType != MigrationJobType.CoopRestore || resultCode != ItemResult.RESULT_SUCCESS_EXISTS;
        }

        /// <summary>
        /// Only a fresh RESULT_SUCCESS counts as a folder import. RESULT_SUCCESS_EXISTS does not.
        /// </summary>
        public static bool ShouldCountFolderImport(int resultCode)
        {
            return resultCode == ItemResult.RESULT_SUCCESS;
        }

        /// <summary>
        /// Both success codes are excluded, so an existing folder counts as neither a success nor a
        /// failure.
        /// </summary>
        public static bool ShouldCountFolderImportFailure(int resultCode)
        {
            return resultCode != ItemResult.RESULT_SUCCESS && resultCode != ItemResult.RESULT_SUCCESS_EXISTS;
        }

        /// <summary>
        /// A success raises both the export and import email success counters, unless the job is a
        /// CoopRestore, in which case neither changes. A failure raises only the export failure
        /// counter.
        /// </summary>
        public static void RecordAlreadyMigratedMail(IUserStatistics statistics, MigrationJobType? jobType, bool success)
        {
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));

            if (success)
            {
                if (ShouldCountMailImport(jobType, ItemResult.RESULT_SUCCESS_EXISTS))
                {
                    statistics.EmailExportSuccess++;
                    statistics.EmailImportSuccess++;
                }
            }
            else
            {
                statistics.EmailExportFailure++;
            }
        }

        private static void LogInternal(BatchResult result)
        {
            var s = new StringBuilder("Result listing...").Append(Environment.NewLine);
            s.Append("Item = ");
            s.Append(result.Id);
            s.Append(", Code = ");
            s.Append(result.Code);
            s.Append(", Reason = ");
            s.Append(result.Reason);
            // The detail part is left out entirely when ExtraDetail is null; an empty string still
            // adds the label.
            if (result.ExtraDetail != null)
            {
                s.Append(", detailed = ");
                s.Append(result.ExtraDetail);
            }

            Logger.Debug(s.ToString());
        }

        /// <summary>
        /// Details are printed only for ItemResultExport and ItemResultImport. The Success and
        /// Failure result types derive straight from ItemResult, so they never show details.
        /// </summary>
        public static void TraceResult(ItemResult res)
        {
            var s = new StringBuilder("Result listing...").Append(Environment.NewLine);
            s.Append("Item = ");
            s.Append(res.Id);
            s.Append(", Code = ");
            s.Append(res.Code);
            s.Append(", Reason = ");
            s.Append(res.Reason);
            s.Append(", Type = ");
            s.Append(res.DetailedType);

            if (res is ItemResultExport exportRes)
            {
                s.Append(", Detailed = ");
                s.Append(exportRes.Details);
            }
            else if (res is ItemResultImport importRes)
            {
                s.Append(", Detailed = ");
                s.Append(importRes.Details);
            }

            Logger.Debug(s.ToString());
        }

        /// <summary>
        /// Does nothing unless document id recording is on and an original location is given.
        /// </summary>
        public static void TrackDocumentsIds(Configuration configuration, string userId, string name, string originalLocation,
                                string destinationLocation, string destinationOwner, string mimeType, string destinationId, string sourceId)
        {
            if (!configuration.RecordDocumentIds)
            {
                return;
            }

            if (string.IsNullOrEmpty(originalLocation))
            {
                return;
            }

            // Multi-server runs use the base InternalDocumentRecord. Other runs use the persistent
            // subclass.
            InternalDocumentRecord document = configuration.MultiServerMigration ? new InternalDocumentRecord(configuration, userId) : new InternalDocumentRecordPersistent(configuration, userId);
            // Hashing the destination location gives the same record id every time a document
            // lands at the same place.
            document.Id = StringUtil.SHA1(destinationLocation);
            document.Name = name;
            document.DestinationLocation = destinationLocation;
            // Set to true for every record written here, whatever the mimeType.
            document.IsGoogleDocument = true;
            document.OriginalLocation = originalLocation;
            document.OriginalLocationHash = StringUtil.SHA1(originalLocation);
            // With no owner given, the default administrator address is used.
            document.DestinationOwner = destinationOwner ?? configuration.DefaultAdministratorUserAddress;
            document.MimeType = mimeType;
            document.DestinationId = destinationId;
            document.SourceId = sourceId;
            document.Timestamp = DateTime.UtcNow;

            DocumentRecordManager.WriteDocumentRecord(configuration, document);
        }

        /// <summary>
        /// Builds a short readable description of an item by loading it from local storage with its
        /// message type. Any exception is logged, and the method then returns an empty string, as
        /// it does for unhandled types.
        /// </summary>
        private static string GetResultDetails(Configuration configuration, string id, string userId, MessageType messageType)
        {
            try
            {
                switch (messageType)
                {
                    case MessageType.Mail:
                        using (IInternalMailMessage message = MailMessageFactory.Create(configuration, userId))
                        {
                            var mailEntry = message.LoadPartial(id);
                            return $"Date = {mailEntry.Date}, Subject = {mailEntry.Subject}";
                        }
                    case MessageType.Appointment:
                        var appointment = new InternalAppointment(configuration, userId);
                        appointment.Load(id);
                        return $"StartDate = {appointment.StartDate}, Subject = {appointment.Title}";
                    case MessageType.Contact:
                        var contact = new InternalContact(configuration, userId);
                        contact.Load(id);
                        return $"Name = {contact.DisplayName}";
                    case MessageType.Group:
                        var group = new InternalGroup(configuration, userId);
                        group.Load(id);
                        // Unlike the other cases, this text starts with ", ". A group without a
                        // name gives an empty string.
                        return !string.IsNullOrEmpty(group.Name) ? $", Name = {group.Name}" : string.Empty;
                    case MessageType.Document:
                    case MessageType.DocumentFolder:
                    case MessageType.LinkParser:
                        var document = new InternalDocument(configuration, userId);
                        document.Load(id);
                        // An empty owner email is shown as "<unknown>" instead of a blank.
                        var owner = string.IsNullOrEmpty(document.OwnerEmail) ? "<unknown>" : document.OwnerEmail;
                        return document.IsFolder
                            ? $"Folder = {document.Title}, Owner = {owner}"
                            : $"Name = {document.Title}, Owner = {owner}";
                    case MessageType.ChatMessage:
                        return "<not sure how to get this yet>";
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Unable to retrieve detail information for object {0}", id);
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds the size of the item whose Guid equals resId to the imported or the exported total.
        /// A null item list does nothing.
        /// </summary>
        public static void SaveMessageSizeStats(Configuration configuration, IUserStatistics statistics, IEnumerable<IImportMessage> items, string resId, bool import)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                // A matching item with size 0 is skipped and the search goes on. The first match
                // with a positive size is used, and then the loop stops.
                if (item.Guid.Equals(resId) && (item.MessageSize) > 0)
                {
                    if (import)
                    {
                        statistics?.IncrementSizeImported(item.MessageSize);
                    }
                    else
                    {
                        statistics.IncrementSizeExported(item.MessageSize);
                    }

                    break;
                }
            }
        }
    }
}
