/*
 * Runs one folder's export as a callback pipeline. The constructor checks and stores its inputs.
 * ProcessAsync resolves the user's configuration, builds an export-direction GraphService and
 * hands ExportMessage to the paged message read as a per-message callback. Each call claims the id
 * in the shared set, fetches the message, converts and saves it through ItemExporter, and updates
 * the success or failure counters. An id is claimed before its export, so a message that fails
 * stays claimed and is not tried again in this run.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using MelveVia.Migrate.Migration.Microsoft.Service;
using NLog;

/// <summary>
/// Exports the messages of one mail folder in the co-op initial sync: the folder's messages that
/// pass the date filter are read page by page from Graph, each one not yet handled in this run
/// is fetched with its MIME content, stored through ItemExporter and counted. The ids it handles go
/// into the set the later mailbox scan skips.
/// </summary>
internal sealed class IncrementalImapFolderProcessor
{
    private static readonly Logger logger = LogManager.GetLogger("IncExportMSFolder");

    private readonly Configuration _configuration;
    private readonly string _importName;
    private readonly string _userId;
    private readonly MsGraphMailFolder _folder;
    private readonly string _dateFilter;
    /// <summary>
    /// If the set is shared, messages are deduplicated across every processor and scan that holds
    /// it; a null here gives a private empty set.
    /// </summary>
    private readonly ConcurrentHashSet<string> _exportedIds;
    private readonly MsGraphCategoryHelper _categoryHelper;

    public IncrementalImapFolderProcessor(Configuration configuration, string importName, string userId, MsGraphMailFolder folder,
        string dateFilter, ConcurrentHashSet<string> exportedIds, MsGraphCategoryHelper categoryHelper)
    {
        // Only configuration, user id and folder are checked; import name, date filter and
        // category helper may be null and are passed on as given.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsNull(folder, nameof(folder));

        _configuration = configuration;
        _importName = importName;
        _userId = userId;
        _folder = folder;
        _dateFilter = dateFilter;
        _exportedIds = exportedIds ?? new ConcurrentHashSet<string>();
        _categoryHelper = categoryHelper;
    }

    public async Task ProcessAsync(IUserStatistics userStatistics, CancellationToken cancellationToken)
    {
        // The lookup uses the import name, not _userId, which is the mailbox Graph is called with.
        // A missing configuration fails the whole folder before any page is read.
        var user = _configuration.LocateUserFromUserId(_importName)
                   ?? throw new InvalidOperationException($"No user configuration for '{_importName}'");
        // This one service is captured by the callback and reused for every message fetched in
        // this folder.
        var graphService = new GraphService(new GraphConfigurationResolver(_configuration, Direction.Export));

        logger.Debug("Processing folder '{FolderName}' ({FolderId}) of '{UserId}'", _folder.Name, _folder.Id, _userId);
        // The paging call invokes ExportMessage for each returned message. The date filter and the
        // select list decide which messages and properties each page holds.
        var args = new GetMailFolderMessagesArgs(_userId, _folder.Id,
            (message, statistics, folder) => ExportMessage(graphService, user, message, statistics, folder),
            userStatistics, _dateFilter, _folder, MsGraphMessage.MailMessageSelect, cancellationToken);
        await graphService.Email.GetMailFolderMessagesAsync(args);
    }

    private void ExportMessage(GraphService graphService, UserConfiguration user, MsGraphMessage message, IUserStatistics statistics, MsGraphMailFolder folder)
    {
        var id = message.Id;
        // Add returns false for an id already present, so a message met twice is exported once.
        if (string.IsNullOrEmpty(id) || !_exportedIds.Add(id))
        {
            return;
        }

        var result = new ItemResultExport(_configuration, _importName) { Id = id, UserId = _importName, DetailedType = "Email" };
        try
        {
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, logger, id);

            // Only the MIME branch fills this stream; in headers-only mode it stays empty.
            using var mimeStream = new MemoryStream();
            // Headers-only mode fetches the minimum header properties; otherwise the full MIME
            // content is read into mimeStream. Either message is disposed when the method ends.
            using var graphMessage = _configuration.MessageHeadersOnly
                ? TaskHelper.ExecuteSyncTask(() => graphService.Email.GetMessage(_userId, id, null, MsGraphMessage.MinimumMessageHeaderPropertiesWithHeaders))
                : TaskHelper.ExecuteSyncTask(() => graphService.Email.GetMessageMimeContent(message, mimeStream, _userId));

            result.Details = $"ID: '{message.SentDateTime?.DateTime}' Subject: '{graphMessage.Subject}";
            using var exporter = new ItemExporter(_configuration, user, id, folder, DateTime.Now, _categoryHelper);
            // An item already processed for this import name counts as a success without being
            // rebuilt. Otherwise it must both convert and save, and the && runs Save only after a
            // true conversion. Starting at retry count 0, conversion makes up to four attempts.
            if (exporter.ItemHasBeenProcessed(_importName)
                || (exporter.ProcessMailMessageMime(graphMessage, statistics, 0, false, result.FailedItem) && exporter.Save(true, null)))
            {
                result.Save(true);
                statistics.EmailExportSuccess++;
            }
            else
            {
                // Reached when conversion or saving returns false without throwing; no item error
                // is saved on this path.
                statistics.EmailExportFailure++;
            }
        }
        catch (ImportThreadException)
        {
            // Rethrown unchanged so it leaves this method instead of being counted below as one
            // failed message.
            throw;
        }
        catch (Exception e)
        {
            logger.Warn(e, "Export of message '{MailId}' in folder '{FolderName}' failed", id, folder?.Name);
            statistics.EmailExportFailure++;
            // Any other exception, including the last one rethrown after the retries, is counted
            // once and recorded against the result.
            ItemExporterBase.SaveItemError(result, id, MessageType.Email, e, statistics);
        }
    }
}
