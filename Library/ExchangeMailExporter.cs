/*
 * Exports mail and calendar items from Exchange, either from listed folders or from the
 * failed-item retry source. ExportItem is the per-item path. It filters by item class, checks
 * migration history and the destination for items already migrated, fetches the full item,
 * converts and saves it through MessageExporter, records the result and statistics, and then hands
 * successful items to the import monitor. MigratedItemIds and BatchSize are shared by every
 * ExportItem call on one instance, so an item id is exported at most once per exporter. Item-class
 * filters are built in the constructor before any export runs.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.Export.ExportItemSource;

using Independentsoft.Exchange;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using Item = Independentsoft.Exchange.Item;
using MessageType = MelveVia.Migrate.Migration.Core.MessageType;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using DI = MelveVia.Migrate.Common.DI;
using CustomExceptions = MelveVia.Migrate.Migration.Core.CustomExceptions;

internal sealed class ExchangeMailExporter : ExchangeItemExporter
{
    /// <summary>
    /// Ids exported by this instance. Add returning false marks a repeat, which ExportItem then
    /// skips.
    /// </summary>
    private readonly HybridSet<string> MigratedItemIds = new HybridSet<string>(false);

    /// <summary>
    /// Built from the configured included item types. When it is empty, no item passes the class
    /// filter except appointments in a calendar folder.
    /// </summary>
    private readonly List<WildcardRegex> _included = new();
    /// <summary>
    /// Patterns that isAppointment uses to recognize appointment item classes.
    /// </summary>
    private readonly List<WildcardRegex> _excludedAppointmentPattern = new();
    private readonly IImportMonitor? _import;
    private readonly ExchangeCategoryManager _exchangeFolderManager;
    private readonly IFailedItemManager _failedItemManager;

    public ExchangeMailExporter(Configuration configuration, ExchangeService service, ExchangeFolderMigrator folderMigrator, UserConfiguration user, ExchangeCategoryManager exchangeFolderManager, IImportMonitor? import, IFailedItemManager failedItemManager)
        : base(configuration, user.ImportName)
    {
        this.exchangeService = service;
        this.ItemFolder = folderMigrator;
        this._user = user;
        this._exchangeFolderManager = exchangeFolderManager;
        this._import = import;
        this._failedItemManager = failedItemManager;

        this.AutodetectTypeFilters();
        this.SetExcludedAppointmentPatterns();
    }

    /// <summary>
    /// Logger for ExchangeMailExporter.
    /// </summary>
    private static readonly NLog.Logger log = NLog.LogManager.GetLogger(nameof(ExchangeMailExporter));

    private void AutodetectTypeFilters()
    {
        foreach (string itemClassWildcard in this._configuration.ExchangeWsIncludedItemTypes.Where(x => !string.IsNullOrEmpty(x)))
        {
            WildcardRegex regex = new WildcardRegex(itemClassWildcard, RegexOptions.IgnoreCase);
            this._included.Add(regex);
        }
    }

    private void SetExcludedAppointmentPatterns()
    {
        this._excludedAppointmentPattern.Add(new WildcardRegex("IPM.Appointment*", RegexOptions.IgnoreCase));
        this._excludedAppointmentPattern.Add(new WildcardRegex("urn:content-classes:appointment*", RegexOptions.IgnoreCase));
    }

    public void ExportFolders(IUserStatistics stats, List<ExchangeFolder> exchangeFolder)
    {
        this.ReadMails(stats, exchangeFolder);
    }

    public void ExportFailedEmails(IUserStatistics stats)
    {
        // Retries items recorded as failed earlier, passing each one's stored folder so calendar
        // detection works as it does for a normal folder export.
        ExchangeFailedEmailSource source = new ExchangeFailedEmailSource(this._failedItemManager, this._configuration, this._user, this.exchangeService);

        foreach (ExchangeMail folderItem in source.EnumerateEmail())
        {
            ExportItem(folderItem.Mail, stats, folderItem.MailFolder);
        }
    }

    /// <summary>
    /// Both bounds are inclusive: an item dated exactly EmailFromDate or EmailToDate passes.
    /// </summary>
    private Restriction GetTimeRestriction(PropertyPath path)
    {
        IsGreaterThanOrEqualTo greaterThanOrEqualTo = new IsGreaterThanOrEqualTo(path, this._configuration.EmailFromDate);
        IsLessThanOrEqualTo lessThanOrEqualTo = new IsLessThanOrEqualTo(path, this._configuration.EmailToDate);
        return new And(greaterThanOrEqualTo, lessThanOrEqualTo);
    }

    private Restriction GetEmailTimeRestrictions()
    {
        // An email passes when any one of its sent, received or created times falls in the
        // configured range.
        return new Or(GetTimeRestriction(MessagePropertyPath.SentTime), GetTimeRestriction(MessagePropertyPath.ReceivedTime), GetTimeRestriction(ItemPropertyPath.CreatedTime));
    }

    private Restriction GetAppointmentTimeRestrictions()
    {
        return GetTimeRestriction(ItemPropertyPath.CreatedTime);
    }

    private void ReadMails(IUserStatistics stats, List<ExchangeFolder> emailFolder)
    {
        try
        {
            log.Debug("GetMail");
            log.Debug("Mailfolders: {0}", emailFolder.Count);

            Restriction dateResctrictions = GetEmailTimeRestrictions();
            Restriction appointmentDateRestrictions = GetAppointmentTimeRestrictions();
            String restrictionString = String.Empty;
            // The deprovisioning query is used only in deprovisioning mode and only when it is not
            // blank; otherwise an empty string is passed.
            if (this._configuration.IsDeprovisioningMode && !String.IsNullOrWhiteSpace(this._configuration.Deprovisioning.OfficeMailQuery))
            {
                restrictionString = this._configuration.Deprovisioning.OfficeMailQuery;

                log.Debug($"OfficeMail Query is set: {restrictionString}");
            }
            // ExportItem is passed as the per-item handler together with both date restrictions
            // and the basic property paths.
            ProcessFolderItems(stats, emailFolder, ItemPropertyPathCatalog.GetItemBasicPaths(), dateResctrictions, appointmentDateRestrictions, ExportItem, restrictionString);
        }
        catch (Exception ex)
        {
            log.Warn(ex, "Tried to get all email from server - failed with error: {0}", ex.Message);
            // Rethrown after logging, so a failure to enumerate folders stops the caller's export.
            throw;
        }
    }

    public void ExportItem(Item item, IUserStatistics stats, ExchangeFolder? itemFolder)
    {
        log.Debug("Saving Exchange Data");

        DateTime migrationStarted = DateTime.Now;

        // Starts with a random partialError file id so that errors raised before the real item id
        // is known still get a unique result. It is replaced by the item id once the full item is
        // fetched.
        ItemResultExport result = new ItemResultExport(this._configuration, this._user.ImportName);

        result.Id = "partialError_" + Guid.NewGuid().ToString() + ".xml";

        string itemClass = item.ItemClass ?? string.Empty;
        string itemId = item.ItemId!.Id!;

        bool isCalendarFolder = this.ItemIsInCalendarFolder(itemFolder);
        // An item counts as an appointment only if it sits in a calendar folder that this user and
        // platform process and its class matches an appointment pattern.
        bool isAppointment = isCalendarFolder && this.isAppointment(itemClass);

        if (!this.DoesItemClassPatternMatch(item, itemClass, isCalendarFolder))
        {
            string itemSubject = item.Subject ?? string.Empty;

            // Excluded items are either recorded as failures with status 500 and a reason, or only
            // logged as a warning. In both cases nothing is exported.
            if (this._configuration.ExchangeWsLogExcludedItems)
            {
                result.Id = itemId;

                stats.EmailExportFailure++;

                ItemExporterBase.SaveItemError(result, itemId, MessageType.Email, (int)HttpStatusCode.InternalServerError, $"{itemSubject} Item '{itemClass}' is not included in migration.", null, null);
            }
            else
            {
                log.Warn("Ignore item storage mapping for '{0}'. ItemId: {1}, ItemClassType: {2}", itemSubject, item.ItemId, item.ItemClass);
            }
            return;
        }

        // The retry record is attached to the result and passed to message conversion, so a
        // failure can be retried later from the failed-item source.
        result.FailedItem = this._failedItemManager.CreateFailedItemRetry(this._configuration, this._user.ImportName, itemId, MessageType.Email, O365FailedItemHelper.CreateFailedMailItemDictionary(itemId, itemFolder?.FolderId.Id), this._user.ExportName);
        try
		{

			MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, log, itemId);

            // This cast assumes that non-appointments are Message instances; any other item type
            // throws here and is recorded as a failure.
            DateTime itemStartDate = isAppointment ? ((Appointment)item).StartTime : ((Message)item).SentTime;

            // Checked with the summary item id before the full item is downloaded, so items
            // already in history cost no fetch.
            if (DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this._configuration, this._user.ImportName, itemId))
            {
                log.Debug("Already on destination. ItemId: '{0}'", itemId);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, stats, itemId, this._user.ImportName, MessageType.Email, true, true, DI.DIProvider.Resolve<ILocalizer>().Get(() => Strings.ItemAlreadyMigratedHistory));
                return;
            }

            // The destination check uses the appointment start time or the message sent time taken
            // from the summary item.
            if (this._import != null && this._import.HadDestinationItem(MessageType.Email, itemId, itemStartDate, null))
            {
                log.Debug("Already on destination. ItemId: '{0}'", itemId);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, stats, itemId, this._user.ImportName, MessageType.Email, true, true, DI.DIProvider.Resolve<ILocalizer>().Get(() => Strings.ItemAlreadyMigratedDestination));
                return;
            }

            Independentsoft.Exchange.Item fullMailItem = this.GetFullItemObject(item);

            // Appointments are identified by EntryId and messages by InternetMessageId. A missing
            // id throws, and the catch below records the throw as a failure under a new
            // partialError id.
            String? outlookImportMessageId = isAppointment ? fullMailItem.EntryId : ((Message)fullMailItem).InternetMessageId;

            if (outlookImportMessageId == null)
            {
                result.Id = $"partialError_{Guid.NewGuid().ToString() + ".xml"}";
                throw new ExchangeWSExporterException($"{nameof(outlookImportMessageId)} not set");
            }

            // The id is taken again from the fully fetched item, and the later checks and the
            // result use this value.
            itemId = fullMailItem.ItemId!.Id!;
            string details = $"{itemStartDate}-{fullMailItem.Subject}";
            // For example, message id "<a1@host>" and import name "user1" give "<a1@host>--user1".
            String historyId = outlookImportMessageId + "--" + this._user.ImportName;

            // A repeat id returns here without any result or statistics update.
            if (!this.MigratedItemIds.Add(itemId))
            {
                log.Debug("ID '{0}' already seen, skipping.", itemId);
                return;
            }

            result.UserId = this._user.ImportName;
            result.Details = details;
            result.DetailedType = MessageType.Email.ToString();

            log.Debug("Adding ItemId '{0}' to results", itemId);
            result.Id = itemId;

            IMigrationHistoryWorkerManager migrationHistoryWorkerManager = DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            // Checks history again under the composite id and the refreshed item id.
            if (migrationHistoryWorkerManager.HadHistoryResult(this._configuration, this._user.ImportName, historyId) ||
                migrationHistoryWorkerManager.HadHistoryResult(this._configuration, this._user.ImportName, itemId))
            {
                log.Debug("Already on destination. ItemId: '{0}'", itemId);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, stats, itemId, this._user.ImportName, MessageType.Email, true, true, DI.DIProvider.Resolve<ILocalizer>().Get(() => Strings.ItemAlreadyMigratedHistory));
                return;
            }

            // True only when the setting is on and the class is exactly "S/MIME.EncryptedMessage",
            // ignoring case. Save is then told not to modify the message.
            bool isPreserveSmimeSignature = this._configuration.ExchangeWsMigrateSmimeUnmodified && "S/MIME.EncryptedMessage".Equals(fullMailItem.ItemClass, StringComparison.OrdinalIgnoreCase);

            bool success = true;
            long size = 0;
            using (MessageExporter toWsMail = new MessageExporter(this._configuration, this._user, itemId, itemFolder, migrationStarted, this._exchangeFolderManager))
            {
                // An item MessageExporter already processed is not converted again. It is marked
                // as already existing, and success stays true, so it is still saved and counted as
                // a success.
                if (!toWsMail.ItemHasBeenProcessed(this._user.ImportName))
                {
                    // Appointments go through the retrying appointment export and messages through
                    // message conversion. A false from either, or from Save, sets success to
                    // false, so no result is saved, no statistics change and the import monitor is
                    // not called.
                    if (isAppointment
                       ? toWsMail.ExportWithRetry((Appointment)fullMailItem, this.exchangeService, stats, 0)
                       : toWsMail.MakeWsMailItemFromExchangeItem((Message)fullMailItem, stats, 0, false, result.FailedItem))
                    {
                        if (toWsMail.Save(!isPreserveSmimeSignature, null))
                        {
                            // BatchSize counts only items actually saved.
                            this.BatchSize++;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    result.Code = ItemResult.RESULT_SUCCESS_EXISTS; //Indicate it was already migrated
                    result.Reason = "Exchange Web Services: Duplicate item detected (currently ignored)";
                }

                if (success)
                {
                    size = toWsMail.OriginalSize;

                    result.Save(true);

                    stats.EmailExportSuccess++;
                }
            }
            
            // Runs after the MessageExporter is disposed, with the size read inside the using
            // block.
            if (success && this._import != null)
            {
                this._import.CheckImport(itemId, size, stats, MessageType.Email, null);
            }
        }
        catch (ImportThreadException)
        {
            // Import-thread and thread-join-timeout exceptions pass through uncounted so they stop
            // the run.
            throw;
        }
        catch (CustomExceptions.ThreadJoinTimeoutIsOverException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Every other exception counts as one export failure and is saved under the result's
            // current id.
            stats.EmailExportFailure++;

            ItemExporterBase.SaveItemError(result, itemId!, MessageType.Email, ex, null!);
        }
    }

    /// <summary>
    /// Returns true if the specified <paramref name="itemFolder"/> is equal to the Calendar FolderType.
    /// </summary>
    /// <remarks>
    /// This also checks the reported migration type to ensure that the user is able to process an Item in the Calendar.
    /// </remarks>
    /// <param name="itemFolder">The <see cref="ExchangeFolder"/> that contains the Item in question.</param>
    /// <returns>True if the Item resides in a Calendar.</returns>
    private bool ItemIsInCalendarFolder(ExchangeFolder? itemFolder)
    {
        // Calendar handling applies only when the user processes calendars and the import platform
        // is Default or Import_Export. In that case itemFolder must not be null.
        if (this._user.ProcessCalendar &&
            (this._configuration.MigrationPlatformImport == MigrationPlatformImport.Default ||
             this._configuration.MigrationPlatformImport == MigrationPlatformImport.Import_Export))
        {
            return itemFolder!.FolderType == BasicFolderType.Calendar;
        }

        return false;
    }

    /// <summary>
    /// Returns a mail with headers if <code>conf.MessageHeadersOnly</code> is true, else a full item.
    /// </summary>
    private Independentsoft.Exchange.Item GetFullItemObject(Independentsoft.Exchange.Item item)
    {
        // An empty or null class defaults to "IPM.Note", so such items are fetched as messages.
        string typeString = "IPM.Note";

        if (!string.IsNullOrEmpty(item.ItemClass))
        {
            typeString = item.ItemClass;
        }

        // Appointments are always fetched whole, even when MessageHeadersOnly is set.
        if (this.isAppointment(typeString))
        {
            return this.exchangeService.GetAppointment(item.ItemId!);
        }
        if (this._configuration.MessageHeadersOnly)
        {
            return this.exchangeService.GetMessage(item.ItemId!, ItemPropertyPathCatalog.GetMessageHeaderPaths());
        }

        return this.GetMessageItemObject(item);
    }

    private Independentsoft.Exchange.Item GetMessageItemObject(Independentsoft.Exchange.Item item)
    {
        Stream? destination = null;

        string tempFilepath = MailMessageUtils.GetTempFileName(this._configuration);

        try
        {
            // The configured storage picks where the fetched message content is buffered: memory,
            // an encrypted temporary file, or a temporary file.
            switch(_configuration.MailStorage)
            {
                case IntermediateMailStorage.InMemory:
                    destination = new MemoryStream();
                    break;
                case IntermediateMailStorage.FileTempEncrypted:
                    destination = new ResettableCryptoStream(tempFilepath, FileHashType.SHA256, FileHashType.SHA256, BackingFileOperation.Delete);
                    break;
                case IntermediateMailStorage.FileTempAutoDelete:
                    destination = AutoDeleteFileStream.Create(tempFilepath);
                    break;
            }

            return this.exchangeService.GetMessage(item.ItemId!, ItemPropertyPathCatalog.BuildPropertyPaths(_configuration), destination);

        }
        finally
        {
            // The buffer is disposed once GetMessage returns or throws, so each item's stream
            // lasts only for its own fetch.
            destination!.Dispose();
        }
    }

    /// <summary>
    /// Verify if this <paramref name="item"/> should not be exported. Returns false if the item should be skipped/ignored.
    /// </summary>
    private bool DoesItemClassPatternMatch(Item item, string itemClass, bool isCalendarAppointment)
    {
        // The class must match an included pattern and the raw ItemClass must not be in the
        // excluded list. For example, with "IPM.Note*" included, "IPM.Note.SMIME" passes unless it
        // is excluded.
        bool shouldExportAll = this._included.Any(wildcard => wildcard.IsMatch(itemClass)) && !this._configuration.ExchangeWsExcludedItemTypes.Contains(item.ItemClass);

        // In calendar folders, appointments pass even if no included pattern matches or their
        // class is excluded.
        if (!shouldExportAll && isCalendarAppointment)
        {
            // Check that the item type we've found fits within the expected paramters to be migrated
            shouldExportAll = this.isAppointment(itemClass);
        }

        return shouldExportAll;
    }

    /// <summary>
    /// Returns true if the item class matches one of the appointment patterns.
    /// </summary>
    private bool isAppointment(string itemClass)
    {
        // Case-insensitive. For example, "IPM.Appointment.Occurrence" and
        // "urn:content-classes:appointment" both match.
        return this._excludedAppointmentPattern.Any(wildcard => wildcard.IsMatch(itemClass));
    }
}
