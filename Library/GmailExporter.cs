/*
 * Exports one user's Gmail messages or chats through the Gmail API and records each one as an
 * exported item. ProcessEmails and ProcessFailedEmails drive a run: labels are cached first, then
 * message ids come from paged list queries or from the failed-item source and are passed to
 * ProcessFullMessage. That method reads headers, builds a per-user deposit id and skips items that
 * were already seen, already migrated or already at the destination. It then downloads the body by
 * one of three storage paths and saves a record that carries the message's label names. The label
 * cache, the in-flight id set and the seen-id store are shared by parallel workers, and a static
 * lock is taken around statistics updates and most result writes.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Export.ExportItemSource;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

#nullable enable

/// <summary>
/// Bound to the single user passed to the constructor. It owns a seen-id store that Dispose
/// releases.
/// </summary>
internal sealed class GmailExporter : IDisposable
{
  private readonly Configuration _configuration;
  private readonly IUserStatistics? _userStatistics;
  /// <summary>
  /// Holds the deposit ids already handled by this exporter, each suffixed with the user's import
  /// name. ProcessFullMessage checks and fills it, so an id that appears again later in the run is
  /// skipped.
  /// </summary>
  private readonly SqliteBackedDictionary<object> _previouslyImportedItems;
  private readonly UserConfiguration _userConfiguration;
  private readonly GmailService _gmailService;
  private readonly GoogleMailService _googleMailService;
  private readonly IImportMonitor? _importMonitor;
  private readonly IFailedItemManager _failedItemManager;
  /// <summary>
  /// Gmail message ids that parallel workers are handling right now. A successful TryAdd claims the
  /// id, so two workers never process the same id at once. ProcessEmails clears the set after the
  /// messages are done.
  /// </summary>
  private readonly ConcurrentDictionary<string, byte> itemsBeingProcessed = new ConcurrentDictionary<string, byte>();
  /// <summary>
  /// Import name, used as the user key for history checks, result records and failed-item retries.
  /// </summary>
  private readonly string _originalUserId;
  /// <summary>
  /// Gmail address resolved for the export direction; every API request path uses it.
  /// </summary>
  private readonly string _userId;
  /// <summary>
  /// Maps label id to Label. GetUserLabels fills it in bulk before the parallel work starts, and
  /// GetMessageLabels adds to it lazily. Worker reads and writes go through _mappingLock.
  /// </summary>
  private readonly Dictionary<string, Label> _googleLabels = new Dictionary<string, Label>();
  private readonly object _mappingLock = new object();
  /// <summary>
  /// Built on first use from the configured excluded folder names: blanks are dropped, entries
  /// trimmed and compared case-insensitively. It is volatile so other workers see the built set.
  /// Two workers may both build it, but they produce equal sets.
  /// </summary>
  private volatile HashSet<string>? _excludedLabels;
  /// <summary>
  /// Static, so it is shared by every exporter instance in the process and not only by this user's
  /// workers.
  /// </summary>
  private static readonly object DiskAccessLock = new object();
  private static readonly Logger Logger = LogManager.GetLogger("GMailApiExporter");

  public GmailExporter(
    Configuration configuration,
    UserConfiguration currentUserInformation,
    IUserStatistics? migrationUserStatistics,
    IImportMonitor? importMonitor,
    IFailedItemManager failedItemManager)
  {
    _configuration = configuration;
    _userConfiguration = currentUserInformation;
    _originalUserId = currentUserInformation.ImportName;
    // The export-direction address drives the Gmail client and every request. The import name
    // above stays the key for local records.
    _userId = GoogleAddressUtil.GetEmail(currentUserInformation, configuration, MelveVia.Migrate.Migration.Core.Enums.Direction.Export);
    _userStatistics = migrationUserStatistics;
    _previouslyImportedItems = new SqliteBackedDictionary<object>(configuration);
    _gmailService = new GoogleServiceFactory(_configuration).Gmail(_userId, true);
    // Second service, used only by the three raw download helpers to stream full message bodies
    // into a crypto stream.
    _googleMailService = new GoogleMailService(_configuration, _configuration.GMailAdminName, _userId, _userConfiguration.ImportName, MelveVia.Migrate.Migration.Core.Enums.Direction.Export);
    _importMonitor = importMonitor;
    _failedItemManager = failedItemManager;
  }

  public void Dispose()
  {
    if (_previouslyImportedItems == null)
      return;
    _previouslyImportedItems.Dispose();
  }

  internal void TestConnection()
  {
    // Lists labels and discards the response, so only a failing request or credential problem
    // surfaces.
    _gmailService.Users.Labels.List(_userId).ExecuteWithRetry(_configuration, scope: ScopeMessageType.Mail, behaviour: ReturnBehaviour.Default);
  }

  private void ListFolders()
  {
    try
    {
      GmailExporter.Logger.Debug("Listing labels");
      _userStatistics.UpdateStatus("Listing labels");
      // Wraps GetUserLabels in a retry executor with fixed settings. This sits on top of the
      // per-request retry that GetUserLabels already uses.
      new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 250, 10000)).Execute(new Action(GetUserLabels), "GMail API List Folders Export", false);
    }
    catch (Exception ex)
    {
      GmailExporter.Logger.Warn("Unable to list users labels. {ExMessage}", ex.Message);
      // Any failure, even after retries, is rethrown as GoogleExporterException carrying the
      // message, so callers handle one exception type.
      throw new GoogleExporterException(ex.Message ?? ex.InnerException.Message);
    }
  }

  /// <summary>
  /// Runs a full export for one mode. After all messages are processed, the in-flight set is
  /// cleared and the stored ids are handed to the import monitor under the disk lock.
  /// </summary>
  public void ProcessEmails(MailProcessingMode mode)
  {
    GmailExporter.Logger.Debug("Processing email messages");
    if (mode == MailProcessingMode.Email)
    {
      // Only Email mode needs the label cache. In Chat mode GetMessageLabels uses the single
      // configured chat label and never reads the cache.
      ListFolders();
    }
    ProcessMessages(mode);
    itemsBeingProcessed.Clear();
    lock (GmailExporter.DiskAccessLock)
      _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.Mail);
  }

  /// <summary>
  /// Retries items that were recorded as failed. Ids come from the failed-item source and are
  /// processed one after another, with the default Email mode and exclusion off.
  /// </summary>
  public void ProcessFailedEmails()
  {
    // Labels are listed first because these ids run in Email mode, which maps label ids to names.
    ListFolders();
    GoogleFailedEmailsSource failedEmailsSource = new GoogleFailedEmailsSource(_failedItemManager, _configuration, _userConfiguration);
    foreach (string enumerateEmailId in failedEmailsSource.EnumerateEmailIds())
      ProcessFullMessage(enumerateEmailId, DateTime.Now);
    lock (GmailExporter.DiskAccessLock)
      _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.Mail);
  }

  /// <summary>
  /// Runs every query from GmailQueryHelper, pages through each result set and processes each
  /// page's messages in parallel. When the helper flags an excluded or chat run, the user status is
  /// swapped for a progress text and restored at the end, and ProcessFullMessage applies label
  /// exclusion.
  /// </summary>
  private void ProcessMessages(MailProcessingMode mode)
  {
    _userStatistics.UpdateStatus("Processing messages");
    List<string> queries = GmailQueryHelper.GetQueries(_configuration, mode, out bool isExcludedRunOrChatsRun);
    string previousStatus = null;
    if (isExcludedRunOrChatsRun && _userStatistics != null)
    {
      previousStatus = _userStatistics.Status;
      _userStatistics.UpdateStatus($"Processing excluded messages with chunked queries count: {queries.Count}, Excluded folders count:{_configuration.ExcludedFolders.Count}");
    }
    foreach (string query in queries)
    {
      UsersResource.MessagesResource.ListRequest listRequest = _gmailService.Users.Messages.List(_userId);
      listRequest.Q = query;
      // Whether spam and trash are searched is derived from the configured migration folders.
      listRequest.IncludeSpamTrash = new bool?(GmailQueryHelper.GetIncludeSpamTrashParameter(_configuration.MigrationFolders));
      int pageCount = 0;
      do
      {
        // BadRequest is handed to the retry helper in its status-code list. A null response ends
        // paging for this query at the break below.
        ListMessagesResponse messagesResponse = listRequest.ExecuteWithRetry<ListMessagesResponse>(_configuration, scope: ScopeMessageType.Mail, statusCodes: new List<HttpStatusCode>()
        {
          HttpStatusCode.BadRequest
        });
        if (messagesResponse != null)
        {
          // The next token is stored before the page is processed so the loop condition can read
          // it. A missing or empty token ends paging for this query.
          listRequest.PageToken = messagesResponse.NextPageToken;
          if (messagesResponse.Messages?.Any<Message>() == true)
          {
            // pageCount is post-incremented, so the first page is logged as 0 and the next as 1.
            GmailExporter.Logger.Debug<int, int, long?>("Page count: {PageCount}, Processing {ProcesingCount} items. Estimates count: {ResultSizeEstimate}", pageCount++, messagesResponse.Messages.Count, messagesResponse.ResultSizeEstimate);
            Parallel.ForEach<Message>(messagesResponse.Messages, new ParallelOptions()
            {
              MaxDegreeOfParallelism = _configuration.GoogleExportThreadCount
            }, message =>
            {
              // TryAdd fails when another worker already holds this id, for example when pages or
              // queries overlap, and then the message is skipped.
              if (!itemsBeingProcessed.TryAdd(message.Id, 0))
              { 
                GmailExporter.Logger.Debug<string>("Item with Id '{Id}' has already been processed, skipping", message.Id);
              }
              else
              {
                // Once processing finishes, the id is released so a later query can claim it
                // again. The seen-id store then does the duplicate check.
                ProcessFullMessage(message.Id, DateTime.Now, mode, isExcludedRunOrChatsRun);
                itemsBeingProcessed.Remove(message.Id, out _);
              }
            });
            // Inside a do-while, continue jumps to the page-token check and does not restart the
            // body.
            continue;
          }
          GmailExporter.Logger.Debug<int>("Page count: {PageCount}, 0 items returned.", pageCount++);
          continue;
        }
        break;
      }
      while (!string.IsNullOrEmpty(listRequest.PageToken));
    }
    // Status is restored only when it was replaced above.
    if (!isExcludedRunOrChatsRun || _userStatistics == null)
      return;
    _userStatistics.UpdateStatus(previousStatus);
  }

  /// <summary>
  /// Exports one Gmail message. The headers give a deposit id of the form Message-ID plus "_" plus
  /// the import name. The message is skipped if that id was seen in this run, is in migration
  /// history, or matches a destination item. Otherwise the body is downloaded, label exclusion is
  /// applied and a record is saved. A GoogleScopeException, ImportThreadException or
  /// ThreadJoinTimeoutIsOverException propagates to the caller. Other failures are recorded per
  /// item.
  /// </summary>
  private void ProcessFullMessage(string messageId, DateTime time, MailProcessingMode mode = MailProcessingMode.Email, bool runExclusion = false)
  {
    MessageType messageType = mode == MailProcessingMode.Email ? MessageType.Mail : MessageType.Chat;
    GmailExporter.Logger.Debug<string>("Processing individual message of type: {MessageTypeToString}", messageType.ToString());
    // Only these headers are requested in the metadata call. They feed the deposit id, the
    // destination date check, the result details and the deprovisioning headers.
    string[] headersToRetrieve = new List<string>()
    {
            "Message-ID",
            "Date",
            "Subject",
            "To",
            "Cc",
            "From",
            "Bcc"
    }.ToArray();
    Message message;
    // A false return means the header fetch failed and the failure has already been recorded
    // against the Gmail id.
    if (!GetMinimalMessage(messageId, mode, headersToRetrieve, out Dictionary<string, List<string>> headers, out message))
      return;
    string depositID = MailMessageUtils.GetHeaderValue(headers, "Message-ID");
    // Messages without a Message-ID get a synthetic one. Gmail id 18c2 becomes "<18c2@" +
    // GoogleExportDomain + ">", the same form GetMinimalMessage builds for chats.
    if (string.IsNullOrEmpty(depositID))
    {
      depositID = $"<{messageId}@{_configuration.GoogleExportDomain}>";
    }

    // Example: Message-ID "<a1@host>" with import name "user1" gives "<a1@host>_user1". The suffix
    // keeps ids apart when several users hold the same message.
    string productionDepositId = depositID + "_" + _userConfiguration.ImportName;
    GmailExporter.Logger.Debug("Message ID is: {MessageId}", depositID);
    if (_previouslyImportedItems.ContainsKey(productionDepositId))
    {
      GmailExporter.Logger.Debug<string>("Message ID is: {Id}, and has already been processed", productionDepositId);
    }
    else
    {
      // The id is marked as seen before any download, so a second occurrence later in the run is
      // skipped whatever this attempt's outcome.
      this._previouslyImportedItems.Add(productionDepositId);
      IMigrationHistoryWorkerManager required = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
      if (required.HadHistoryResult(_configuration, _originalUserId, productionDepositId))
      {
        GmailExporter.Logger.Debug<string>("Item with Id '{Id}' has already been migrated, skipping", productionDepositId);
        lock (GmailExporter.DiskAccessLock)
          ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, productionDepositId, this._userConfiguration.ImportName, MessageType.Mail, true, true, "Already Migrated");
      }
      else
      {
        // The destination lookup runs only when the Date header parses as RFC 822. With an
        // unparsable or missing date, the item goes on to export.
        if (Rfc822DateParser.TryParse(MailMessageUtils.GetHeaderValue(headers, "Date"), out var date) &&
            this._importMonitor?.HadDestinationItem(messageType, productionDepositId, date, messageId) == true)
        {
          GmailExporter.Logger.Debug<string>("Item with Id '{Id}' has already been migrated as identified by destination matched ID, skipping", productionDepositId);
          lock (GmailExporter.DiskAccessLock)
            ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, productionDepositId, _userConfiguration.ImportName, MessageType.Mail, true, true, "Already Exists");
        }
        else
        {
          // Details come from the metadata headers here. The chat branch overwrites them with
          // values taken from the full message.
          ItemResultExport itemResultExport = new ItemResultExport(_configuration, _originalUserId)
          {
            UserId = _originalUserId,
            Details = $"Date: {MailMessageUtils.GetHeaderValue(headers, "Date")}, Subject: {MailMessageUtils.GetHeaderValue(headers, "Subject")}",
            DetailedType = messageType.ToString(),
            Id = productionDepositId
          };
          IInternalMailMessage internalMailMessage = MailMessageFactory.Create(this._configuration, this._originalUserId);
          // Derived from the deposit id; only the two disk storage paths use it.
          string tempFileName = MailMessageUtils.GetTempFileName(this._configuration, productionDepositId);
          itemResultExport.FailedItem = internalMailMessage.FailedItemRetry;
          try
          {
            // A retry entry is created before the download so the failure handler below can attach
            // it to the recorded failure.
            internalMailMessage.FailedItemRetry = _failedItemManager.CreateFailedItemRetry(_configuration, _originalUserId, productionDepositId, MessageType.Mail, GoogleFailedItemHelper.CreateMailChatId(messageId, mode), this._userConfiguration.ExportName);
            if (mode == MailProcessingMode.Chat)
            {
              // Chats are fetched in full format and built from the payload. The raw streaming
              // path below is used only for email.
              UsersResource.MessagesResource.GetRequest getRequest = this._gmailService.Users.Messages.Get(this._userId, messageId);
              getRequest.Format = new UsersResource.MessagesResource.GetRequest.FormatEnum?(UsersResource.MessagesResource.GetRequest.FormatEnum.Full);
              message = getRequest.ExecuteWithRetry<Message>(_configuration, scope: ScopeMessageType.Mail);
              ProcessMinimalMessageRaw(message, internalMailMessage, depositID);
              itemResultExport.Details = $"Date: {internalMailMessage.EmailDate}, Subject: {internalMailMessage.Subject}";
              if (_configuration.IsDeprovisioningMode)
              {
                internalMailMessage.SourceId = messageId;
                internalMailMessage.SourcePlatform = new MigrationPlatformExport?(_configuration.MigrationPlatform);
                internalMailMessage.InternalMessageId = depositID;
                internalMailMessage.InternalSubject = internalMailMessage.Subject;
                internalMailMessage.InternalFromAddress = internalMailMessage.FromAddress;
              }
            }
            else
            {
              // Raw-format request limited to the raw field. The storage helpers stream the
              // response body into a crypto stream.
              string requestUri = $"https://www.googleapis.com/gmail/v1/users/{this._userId}/messages/{messageId}?format=raw&fields=raw";
              (int dataLength, bool hasAttachment) result;
              // Memory buffers the raw message in RAM, DirectToDisk goes through
              // ProcessRawMessageViaDisk, and any other setting uses ProcessRawMessageDirectDisk.
              // Each returns the byte length and whether attachments were seen.
              switch (_configuration.MailStorage)
              {
                case IntermediateMailStorage.Memory:
                  result = ProcessRawMessageInMemory(productionDepositId, internalMailMessage, message, requestUri);
                  break;
                case IntermediateMailStorage.DirectToDisk:
                  result = ProcessRawMessageViaDisk(productionDepositId, internalMailMessage, tempFileName, requestUri);
                  break;
                default:
                  result = ProcessRawMessageDirectDisk(productionDepositId, internalMailMessage, tempFileName, requestUri);
                  break;
              }
              // Stamps the deposit-based Message-ID, including the synthetic one, onto the
              // exported message so it matches the id used in duplicate checks.
              internalMailMessage.AddHeaderField("Message-ID", depositID);
              if (_configuration.IsDeprovisioningMode)
              {
                internalMailMessage.SourceId = messageId;
                internalMailMessage.SourcePlatform = new MigrationPlatformExport?(_configuration.MigrationPlatform);
                // Deprovisioning headers are built from the original metadata headers plus the
                // downloaded size and attachment flag.
                MailMessageUtils.SetDeprovisioningHeaders(headers, depositID, internalMailMessage, result.dataLength, result.hasAttachment);
              }
            }
          }
          catch (GoogleScopeException ex)
          {
            // A scope error removes the temp file and disposes the message, then propagates and is
            // not recorded as an item failure.
            MailMessageUtils.CleanupTempFile(_configuration, internalMailMessage);
            internalMailMessage.Dispose();
            throw;
          }
          catch (Exception ex)
          {
            GmailExporter.Logger.Error(ex, "Error process message {MessageId}", depositID);
            MailMessageUtils.CleanupTempFile(_configuration, internalMailMessage);
            // Any other download error is recorded as an export failure together with the retry
            // entry, and the message is abandoned without a saved record.
            lock (GmailExporter.DiskAccessLock)
              ItemResult.RecordItemExportFailure(_configuration, productionDepositId, this._originalUserId, messageType, $"Unable to download message with Gmail Id {messageId}. {ex.Message}", this._userStatistics, internalMailMessage.FailedItemRetry);
            internalMailMessage.Dispose();
            return;
          }
          try
          {
            // Label names are resolved after the download because exclusion and the saved record
            // both depend on them.
            List<string> labels = this.GetMessageLabels(mode, message, productionDepositId);
            if (runExclusion)
            {
              if (this._excludedLabels == null)
                this._excludedLabels = new HashSet<string>(this._configuration.ExcludedFolders.Where<string>(f => !string.IsNullOrWhiteSpace(f)).Select<string, string>(f => f.Trim()), StringComparer.OrdinalIgnoreCase);
              // Drops the message if any of its label names is excluded. For example, a configured
              // " Archive " is trimmed to "Archive" and matches a label "archive". No result is
              // recorded for a dropped message.
              if (labels.Any<string>(template => this._excludedLabels.Contains(template)))
              {
                GmailExporter.Logger.Trace<string, string>("Email excluded {EmailId} via label:{Labels}", internalMailMessage.Id, string.Join("|", internalMailMessage.Labels));
                MailMessageUtils.CleanupTempFile(this._configuration, internalMailMessage);
                internalMailMessage.Dispose();
                return;
              }
            }
            bool saved = true;
            // The record is disposed when this block ends, whether or not the save succeeds.
            using (GoogleAppointmentExporter databaseRecord = new GoogleAppointmentExporter(this._configuration, this._userConfiguration, productionDepositId, MessageType.Mail, time))
            {
              // If the record already exists for this user, nothing is rewritten, and the result
              // is saved with the exists code.
              if (!databaseRecord.ItemHasBeenProcessed(this._originalUserId))
              {
                // Save runs only when SetDataFromMailMessage returns true. Its argument is true
                // except in deprovisioning mode.
                saved = databaseRecord.SetDataFromMailMessage(internalMailMessage, labels, this._userStatistics, mode) && databaseRecord.Save(!this._configuration.IsDeprovisioningMode);
              }
              else
              {
                itemResultExport.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResultExport.Reason = "Item already exists";
              }
              if (saved)
              {
                // The result is saved outside the disk lock. Only the counters and the monitor
                // call below take it.
                itemResultExport.Save(true);
                lock (GmailExporter.DiskAccessLock)
                {
                  if (mode == MailProcessingMode.Email)
                  {
                    // Email successes count only when the job type and result code qualify, so an
                    // exists result may not be counted. Chat successes always count.
                    if (ItemResultsHelper.ShouldCountMailImport(this._configuration.MaasSettings?.JobType, itemResultExport.Code))
                      ++this._userStatistics.EmailExportSuccess;
                  }
                  else
                    ++this._userStatistics.ChatMessageExportSuccess;
                  // Reports the deposit id and the record's original size to the import monitor,
                  // when there is one.
                  this._importMonitor?.CheckImport(productionDepositId, databaseRecord.OriginalSize, this._userStatistics, MessageType.Mail);
                } 
              }
              else
                MailMessageUtils.CleanupTempFile(this._configuration, internalMailMessage);
            }
          }
          catch (GoogleScopeException ex)
          {
            throw;
          }
          catch (ImportThreadException ex)
          {
            throw;
          }
          catch (ThreadJoinTimeoutIsOverException ex)
          {
            throw;
          }
          catch (Exception ex)
          {
            // Other failures raise the mode's failure counter under the lock. The error is then
            // saved on the result outside the lock.
            lock (GmailExporter.DiskAccessLock)
            {
              if (mode == MailProcessingMode.Email)
                ++this._userStatistics.EmailExportFailure;
              else
                ++this._userStatistics.ChatMessageExportFailure;
            }
            ItemExporterBase.SaveItemError(itemResultExport, productionDepositId, messageType, ex, null);
          }
          finally
          {
            // Runs on every exit from the second try, including the exclusion early return.
            internalMailMessage.Dispose();
          }
        }
      }
    }
  }

  /// <summary>
  /// Streams the raw message into a temp file through an MD5-hashing crypto stream and returns its
  /// length and attachment flag. Outside deprovisioning, the message is loaded from the file and
  /// the file is deleted afterwards, even after a failure. In deprovisioning, the file is kept and
  /// only its hex hash is set.
  /// </summary>
  private (int, bool) ProcessRawMessageViaDisk(
    string historyId,
    IInternalMailMessage internalMessageReference,
    string tempFile,
    string requestUri)
  {
    try
    {
      bool hasAttachment;
      int length;
      using (Rfc822CryptoStream destination = new Rfc822CryptoStream(File.OpenWrite(tempFile), FileHashType.Md5, FileHashUtils.GetImportType(_configuration)))
      {
        _googleMailService.GetEmailMessage(historyId, requestUri, destination, 0);
        destination.CompleteWrite();
        hasAttachment = destination.HasAttachments;
        // Length is cast to int, so sizes are taken to fit in Int32.
        length = (int) destination.Length;
        internalMessageReference.Md5Hash = _configuration.IsDeprovisioningMode ? destination.GetDestinationHash(resultType: HashConversion.HashHex) : string.Empty;
      }
      if (!_configuration.IsDeprovisioningMode)
        internalMessageReference.LoadEml(tempFile);
      return (length, hasAttachment);
    }
    finally
    {
      if (!_configuration.IsDeprovisioningMode)
        AutoDeleteFileStream.Delete(tempFile);
    }
  }

  /// <summary>
  /// Streams the raw message into a backing file through a crypto stream. In deprovisioning mode
  /// the file is created new, the stream's AES key, IV and random block are copied onto the
  /// message, and only the hex hash is kept in memory. Otherwise the stream's bytes are copied into
  /// the message as MIME.
  /// </summary>
  private (int, bool) ProcessRawMessageDirectDisk(
    string messageId,
    IInternalMailMessage internalMessageReference,
    string tempFile,
    string requestUri)
  {
    Rfc822CryptoStream rfc822CryptoStream;
    if (_configuration.IsDeprovisioningMode)
    {
      ResettableCryptoStream.GetAes();
      rfc822CryptoStream = new Rfc822CryptoStream(tempFile, FileHashType.Md5, FileHashUtils.GetImportType(_configuration), BackingFileOperation.CreateNew);
      internalMessageReference.StoreKeyBytes = rfc822CryptoStream.Aes.Key;
      internalMessageReference.StoreIVBytes = rfc822CryptoStream.Aes.IV;
      internalMessageReference.StoreRandomValue = rfc822CryptoStream.RandomBlock;
    }
    else
    {
      rfc822CryptoStream = new Rfc822CryptoStream(tempFile, FileHashType.Md5, FileHashType.Md5);
    }
    using (rfc822CryptoStream)
    {
      _googleMailService.GetEmailMessage(messageId, requestUri, rfc822CryptoStream, 0);
      rfc822CryptoStream.CompleteWrite();
      if (!_configuration.IsDeprovisioningMode)
        internalMessageReference.SetFromMimeBytes(rfc822CryptoStream.CopyAsByteArray(true));
      else
        internalMessageReference.Md5Hash = rfc822CryptoStream.GetDestinationHash(resultType: HashConversion.HashHex);
      return ((int) rfc822CryptoStream.Length, rfc822CryptoStream.HasAttachments);
    }
  }

  /// <summary>
  /// Buffers the raw message in a MemoryStream and returns the buffered byte count and attachment
  /// flag. Initial capacity is the metadata SizeEstimate, or 1024 when Gmail gives none. In
  /// deprovisioning the raw bytes and hex hash are stored; otherwise the bytes are parsed as MIME.
  /// </summary>
  private (int, bool) ProcessRawMessageInMemory(
    string historyId,
    IInternalMailMessage internalMessageReference,
    Message? message,
    string requestUri)
  {
    using (Rfc822CryptoStream rfc822CryptoStream = new Rfc822CryptoStream(new MemoryStream(message.SizeEstimate ?? 1024), FileHashType.Md5, FileHashUtils.GetImportType(_configuration)))
    {
      _googleMailService.GetEmailMessage(historyId, requestUri, rfc822CryptoStream, 0);
      rfc822CryptoStream.CompleteWrite();
      byte[] numArray = rfc822CryptoStream.CopyAsByteArray(true);
      if (_configuration.IsDeprovisioningMode)
      {
        internalMessageReference.Rfc822Message = numArray;
        internalMessageReference.Md5Hash = rfc822CryptoStream.GetDestinationHash(resultType: HashConversion.HashHex);
      }
      else
        internalMessageReference.SetFromMimeBytes(numArray);
      return (numArray.Length, rfc822CryptoStream.HasAttachments);
    }
  }

  /// <summary>
  /// Returns label names for one message. In chat mode, or when the message has the CHAT label, the
  /// list holds only the configured chat label, or nothing in archive-backup deprovisioning.
  /// Otherwise each label id is looked up in the cache and fetched on a miss. NotFound yields a
  /// null label, which is skipped. Other failures are logged and skipped, and scope errors
  /// propagate.
  /// </summary>
  private List<string> GetMessageLabels(
    MailProcessingMode mode,
    Message? message,
    string id)
  {
    List<string> messageLabelsFromRequest = new List<string>();
    if (message.LabelIds != null && message.LabelIds.Count > 0)
    {
      if (mode == MailProcessingMode.Chat || message.LabelIds.Contains("CHAT"))
      {
        if (!_configuration.IsDeprovisioningArchiveBackup)
          messageLabelsFromRequest.Add(_configuration.GoogleExportChatsLabel);
      }
      else
      {
        foreach (string labelId in message.LabelIds)
        {
          bool found;
          Label googleLabel;
          // The lock covers only dictionary access, not the API call. Two workers may fetch the
          // same label, and the second write just replaces an equal entry.
          lock (_mappingLock)
            found = _googleLabels.TryGetValue(labelId, out googleLabel);
          if (found)
            messageLabelsFromRequest.Add(googleLabel.Name);
          else
          {
            try
            {
              Label label = _gmailService.Users.Labels.Get(_userId, labelId).ExecuteWithRetry<Label>(_configuration, new List<HttpStatusCode>()
              {
                HttpStatusCode.NotFound
              }, ReturnBehaviour.Null, scope: ScopeMessageType.Mail);
              if (label != null)
              {
                lock (_mappingLock)
                  _googleLabels[label.Id] = label;
                messageLabelsFromRequest.Add(label.Name);
              }
            }
            catch (GoogleScopeException ex)
            {
              throw;
            }
            catch (Exception ex)
            {
              GmailExporter.Logger.Warn<string, string, string>("Unable to get label with Id: {LabelId} for message Id: {MessageId}. {ExMessage}", labelId, id, ex.Message);
            }
          }
        }
      }
    }
    return messageLabelsFromRequest;
  }

  /// <summary>
  /// Fills headers for one message and returns false when they could not be fetched. Chat mode
  /// needs no API call: it synthesizes only the Message-ID, and message stays null. Email mode
  /// makes a metadata request for the given headers. On failure it records an export failure keyed
  /// by the Gmail id, since no deposit id exists yet.
  /// </summary>
  private bool GetMinimalMessage(
    string messageId,
    MailProcessingMode mode,
    string[] headersToRetrieve,
    out Dictionary<string, List<string>> headers,
    out Message? message)
  {
    // Case-insensitive keys let later lookups by "Message-ID" find a header that Gmail returned as
    // "Message-Id".
    headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    message = null;
    if (mode == MailProcessingMode.Chat)
    {
      headers.Add("Message-ID", new List<string>()
      {
        $"<{messageId}@{_configuration.GoogleExportDomain}>"
      });
    }
    else
    {
      try
      {
        UsersResource.MessagesResource.GetRequest getRequest = this._gmailService.Users.Messages.Get(this._userId, messageId);
        getRequest.Format = new UsersResource.MessagesResource.GetRequest.FormatEnum?(UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata);
        getRequest.MetadataHeaders = new Google.Apis.Util.Repeatable<string>(headersToRetrieve);
        message = getRequest.ExecuteWithRetry<Message>(this._configuration, scope: ScopeMessageType.Mail, statusCodes: new List<HttpStatusCode>()
        {
          HttpStatusCode.BadRequest
        });
        foreach (string headerName in headersToRetrieve)
          GmailExporter.ProcessMessageHeader(message, headers, headerName);
      }
      catch (Exception ex)
      {
        FailedItemRetry failedItemRetry = this._failedItemManager.CreateFailedItemRetry(this._configuration, this._originalUserId, messageId, MessageType.Mail, GoogleFailedItemHelper.CreateMailChatId(messageId, mode), this._userConfiguration.ExportName);
        lock (GmailExporter.DiskAccessLock)
          ItemResult.RecordItemExportFailure(this._configuration, messageId, this._originalUserId, MessageType.Mail, $"Unable to download message headers with Gmail Id {messageId}. {ex.Message}", this._userStatistics, failedItemRetry);
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Adds the first payload header whose name matches case-insensitively, stored under Gmail's own
  /// spelling of the name. Only the first value is kept, and nothing is added when the payload or
  /// header is absent.
  /// </summary>
  private static void ProcessMessageHeader(
    Message? message,
    Dictionary<string, List<string>> headers,
    string headerToFind)
  {
    MessagePartHeader? header = message.Payload?.Headers?.FirstOrDefault(h => headerToFind.Equals(h.Name, StringComparison.OrdinalIgnoreCase));
    if (header == null)
      return;
    headers.Add(header.Name, new List<string>()
    {
      header.Value
    });
  }

  /// <summary>
  /// Builds a chat message from a full-format payload. The body is URL-safe base64 decoded as UTF-8
  /// and used as both plain and HTML body. The date comes from InternalDate in epoch milliseconds.
  /// References gets "&lt;threadId@" + GoogleExportDomain + "&gt;", all payload headers are copied,
  /// and the subject reads "Chat from &lt;sender&gt; on &lt;date&gt;".
  /// </summary>
  private void ProcessMinimalMessageRaw(Message? message, IInternalMailMessage mailMessage, string id)
  {
    mailMessage.AddHeaderField("Message-ID", id);
    if (message.Payload != null && message.Payload.Body != null && message.Payload.Body.Data != null)
    {
      mailMessage.Body = Encoding.UTF8.GetString(StringUtil.UrlSafeBase64Decode(message.Payload.Body.Data));
      mailMessage.SetHtmlBody(mailMessage.Body);
    }
    if (message.InternalDate.HasValue)
      mailMessage.SetDateTime(DateTimeUtility.FromEpochMilliseconds(message.InternalDate.Value));
    mailMessage.AddHeaderField("References", $"<{message.ThreadId}@{_configuration.GoogleExportDomain}>");
    if (message.Payload != null && message.Payload.Headers != null)
    {
      foreach (MessagePartHeader header in message.Payload.Headers)
        mailMessage.AddHeaderField(header.Name, header.Value);
    }
    // Set after the header copy so FromAddress and the date string come from the copied headers
    // and InternalDate.
    mailMessage.Subject = "Chat from " + mailMessage.FromAddress + " on " + mailMessage.EmailDateStr;
  }

  /// <summary>
  /// Lists all labels and caches them by id, with later entries replacing earlier ones that share
  /// an id. A null response or label list throws, which lets the retry executor in ListFolders try
  /// again. Null labels are skipped.
  /// </summary>
  private void GetUserLabels()
  {
    ListLabelsResponse labelsResponse = this._gmailService.Users.Labels.List(this._userId).ExecuteWithRetry<ListLabelsResponse>(this._configuration, statusCodes: new List<HttpStatusCode>()
    {
              HttpStatusCode.BadRequest
    }, scope: ScopeMessageType.Mail);
    if (labelsResponse?.Labels == null)
    {
      GmailExporter.Logger.Error("Unable to list users labels. The response for users.labels.list is null");
      throw new GoogleExporterException("Unable to list users labels. The response for users.labels.list is null");
    }
    foreach (Label label in labelsResponse.Labels)
    {
      if (label == null)
      {
        GmailExporter.Logger.Trace("Label is null");
      }
      else
      {
        GmailExporter.Logger.Debug<string, string>("Label Id: {LabelId}, Name: {LabelName}", label.Id, label.Name);
        this._googleLabels[label.Id] = label;
      }
    }
  }
}
