/*
 * Imports mail items, identified by database IDs, into a user's Gmail mailbox or into a Google
 * Group archive. ProcessMessages prepares labels and a database accessor, then SendBatch picks a
 * path by user type: groups are posted one at a time to an upload URL, while other accounts run a
 * bounded Parallel.ForEach. Each message is loaded, date-filtered and optionally has attachments
 * moved to Google Drive in CreateGMailMessage. It is then labelled and sent through
 * GoogleMailService. Results are split into mail and chat lists and, with the per-message
 * metadata, passed to ItemResultsHelper. In Coop mode failures are also published through a sync
 * state publisher that is resolved once and cached.
 */
using System.Diagnostics;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.Coop.Interfaces;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using MelveVia.Migrate.Migration.Google;
using Google;
using Google.Apis.Gmail.v1;
using Google.GData.Client;
using Google.GData.Extensions.Apps;
using NLog;
using DriveType = MelveVia.Migrate.Migration.Core.DriveType;
using Exception = System.Exception;
using Enums = MelveVia.Migrate.Migration.Core.Enums;

internal sealed class GmailMailImporter : BackoffRetryBase, IDisposable
{
	private readonly GmailService _gmailService;
	private readonly UserConfiguration _userConfiguration;
	/// <summary>
	/// Guards lazy creation of _googleDriveService, which parallel workers can request at the same
	/// time.
	/// </summary>
	private readonly object _lockObjectAll = new();
	private readonly object _syncStatePublisherLock = new();
	/// <summary>
	/// Static, so result-list additions are serialized across every importer instance, not only
	/// this one.
	/// </summary>
	private static readonly object _lockObjectResults = new();
	/// <summary>
	/// Static as well; guards the metadata list used by the parallel path.
	/// </summary>
	private static readonly object _lockObjectExceptForMailItem = new();
	private static readonly Logger Logger = LogManager.GetLogger("GMailMailImporter");

	/// <summary>
	/// Running totals for the average import time. The parallel path updates them with Interlocked,
	/// while the group path runs sequentially and updates them directly.
	/// </summary>
	private long _messagesImported;
	private long _importTimes;

	private GoogleDriveFileImporter? _googleDriveService;
	private readonly GoogleAdminService? _googleAdminService;
	private bool _disposed;

	private readonly IGmailLabelsManager _gmailLabelsManager;

	private ISyncStatePublisher? _syncStatePublisher;
	/// <summary>
	/// Set even when resolution fails, so the publisher lookup is attempted at most once per
	/// instance and a null result is cached.
	/// </summary>
	private bool _syncStatePublisherInitialized;

	public GmailMailImporter(Configuration configuration, UserConfiguration userConfiguration,
		GoogleMailService googleMailService, GoogleAdminService? googleAdminService) : base(configuration)
	{
		AppsMigrationNameTable.AppsMigrationBaseFeedUri = this.configuration.GmailBaseMailUrl;
		_userConfiguration = userConfiguration;
		statusText = userConfiguration.ImportName;
		gMailService = googleMailService;
		_googleAdminService = googleAdminService;

		// Resolves the user's Google address for the input direction. The Gmail API client and the
		// labels manager are both bound to that address.
		var userGooleEmailAdress = GoogleAddressUtil.GetEmail(userConfiguration, this.configuration, Enums.Direction.Input);
		_gmailService = new GoogleServiceFactory(this.configuration).Gmail(userGooleEmailAdress, false);
		_gmailLabelsManager = new GmailLabelsManager(configuration, userConfiguration, _gmailService,
			userGooleEmailAdress);
	}

	/// <summary>
	/// Only FolderPath is used: every operation becomes a CreateFolder call. A null operation or
	/// any thrown exception becomes a failed result instead of propagating.
	/// </summary>
	public FolderOperationResult ExecuteFolderOperation(FolderOperation operation)
	{
		if (operation == null)
		{
			Logger.Warn("ExecuteFolderOperation called with null operation");
			return FolderOperationResult.Failed("Null operation");
		}

		Logger.Debug("Executing folder operation: {Operation}", operation.ToString());

		try
		{
			return _gmailLabelsManager.CreateFolder(operation.FolderPath);
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Failed to execute folder operation: {Operation}", operation.ToString());
			return FolderOperationResult.Failed(ex.Message);
		}
	}

	public void Dispose()
	{
		Dispose2(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Repeat calls return early. The Drive importer is disposed only when called with disposing
	/// true.
	/// </summary>
	protected void Dispose2(bool disposing)
	{
		if (_disposed)
		{
			return;
		}

		if (disposing)
		{
			_googleDriveService?.Dispose();
		}

		_disposed = true;
	}

	/// <summary>
	/// Errors are never rethrown; they reach the caller only through gmailOnError. Labels are
	/// initialised before any message is built or sent.
	/// </summary>
	public void ProcessMessages(IUserStatistics statistics, List<string> ids, Action<Exception> gmailOnError)
	{
		try
		{
			_gmailLabelsManager.InitLabels(statistics);

			// Process the ids to import, creating GMail messages as we go
			Logger.Debug("Processing messages by ID");
			var dbAccess = DbAccessFactory.Create(configuration, MailMessageFactory.GetConcreteType(), statusText);
			SendBatch(ids, dbAccess, statistics);
		}
		catch (AggregateException ae)
		{
			Logger.Error("One or more exceptions occurred processing messages for migration. Check subsequent log entries for details.");
			var requiresReAuth = false;
			// Flattening exposes exceptions thrown inside Parallel.ForEach. A single
			// GoogleScopeException anywhere swaps the message for the scope re-authorisation text.
			foreach (var ex in ae.Flatten().InnerExceptions)
			{
				if (ex is GoogleScopeException)
				{
					requiresReAuth = true;
				}

				Logger.Error(ex, ex.Message);
			}

			var exceptionMessage = "Unexpected exception processing import. Message is: " + ae.Message;
			if (requiresReAuth)
			{
				exceptionMessage = GoogleScopeHelper.GetScopeErrorMessage(configuration, false, ScopeMessageType.Mail);
			}

			gmailOnError(new GoogleImporterException(exceptionMessage, ae));
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Unexpected exception processing import. Message is: {ExMessage}", ex.Message);
			gmailOnError(new GoogleImporterException($"Unexpected exception processing import. Message is: {ex.Message}", ex));
		}
	}

	/// <summary>
	/// Returns null for messages outside the date range and for any exception; callers record null
	/// as a failure. After an exception isChat is false, so such items are counted as mail.
	/// </summary>
	private GMailMessage? CreateGMailMessage(IUserStatistics statistics, string id, out bool isChat,
		out FailedItemRetry? failedItemRetry)
	{
		failedItemRetry = null;
		try
		{
			// The memory check runs before the message body is loaded.
			MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, Logger, id);

			using var msg = MailMessageFactory.Create(configuration, statusText);
			if (!msg.Load(id))
			{
				// Thrown inside the try, so a load failure becomes a null return rather than
				// escaping.
				throw new DatabaseException($"Unable to load message with ID {id} from the database, check your database infrastructure");
			}

			// Captured right after loading, before the date filter and Drive upload, so it is set
			// even when later steps fail.
			failedItemRetry = msg.FailedItemRetry;

			isChat = msg.IsChat;
			if (!MailFilter.CheckMessageDateIsInRange(configuration, msg))
			{
				return null;
			}

			// If this an external account (not group/public folder) and the documents are going to external Google Drive, upload them and
			// modify the messages (MIME and database) to reflect the new document ULRs, use the parsed message for downstream
			// proccessing
			if (!_userConfiguration.IsGroupOrPublicFolder() && configuration.DocumentsMigrationType == DocumentMigrationType.DOCUMENTS)
			{
				// Extract attachments
				MailMessageUtils.EnsureRfc822Bytes(configuration, msg);
				// Re-parses the guaranteed RFC822 bytes so attachments are available for upload.
				msg.SetFromMimeBytes(msg.Rfc822Message);

				// Upload the doucments for this message to Google Drive and replace the attachments in the MIME data with references to the documents
				// that were uploaded
				var documents = UploadDocumentsForMessage(statistics, msg.GetUniqueRecipients(RecipientType.To).Select(to => new AclItem { User = to }).ToList(), id);
				var failedDocs = documents.Count(to => to.HasException);
				// One failed attachment fails the whole message, which then returns null through
				// the catch below.
				if (failedDocs > 0)
				{
					throw new GoogleImporterException($"{failedDocs} attachment/s failed");
				}

				if (configuration.DocumentsModifyMessages && documents.Count > 0)
				{
					// Modify the original message to reflect the parsed version?
					EmailUtils.ModifyMessagesWithDocumentUris(msg, documents, DriveType.GoogleDrive);
				}
			}

			return GMailMessage.CreateMessage(configuration, _userConfiguration, msg,
				_userConfiguration.IsGroupOrPublicFolder());
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Failed to create GMailMessage from message with ID: {Id}", id);
			isChat = false;

			return null;
		}
	}

	/// <summary>
	/// The Drive importer is created lazily with double-checked locking and then shared by all
	/// worker threads.
	/// </summary>
	private List<UploadedDocument> UploadDocumentsForMessage(IUserStatistics statistics, List<AclItem> recipientNames,
		string id, bool isExportOperation = false)
	{
		Logger.Debug("Uploading documents for message with Id: {Id}", id);
		if (_googleDriveService == null)
		{
			lock (_lockObjectAll)
			{
				_googleDriveService ??= new GoogleDriveFileImporter(configuration, _userConfiguration, _googleAdminService, null, false, null, null, null);
			}
		}

		return _googleDriveService.ImportDocumentsByLocation(statistics, id, recipientNames, isExportOperation, false);
	}

	/// <summary>
	/// Double-checked: the first check skips the lock once initialised, and the second stops two
	/// threads resolving at once. Resolution needs both DI services; if either is null, or
	/// resolution throws, null is cached.
	/// </summary>
	private ISyncStatePublisher? GetSyncStatePublisher()
	{
		if (_syncStatePublisherInitialized)
		{
			return _syncStatePublisher;
		}

		lock (_syncStatePublisherLock)
		{
			if (_syncStatePublisherInitialized)
			{
				return _syncStatePublisher;
			}

			try
			{
				var metadataPublisher = DIProvider.Resolve<IMetadataPublisher>();
				var metadataHelper = DIProvider.Resolve<IMetadataHelper>();
				if (metadataPublisher != null && metadataHelper != null)
				{
					var commonAttrs = metadataHelper.GetMetadataAttributes();
					_syncStatePublisher = DeltaSyncFactory.CreateSyncStatePublisher(metadataPublisher, commonAttrs);
				}
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Failed to resolve SyncStatePublisher for Coop failure tracking");
			}

			_syncStatePublisherInitialized = true;
		}

		return _syncStatePublisher;
	}

	/// <summary>
	/// Does nothing outside Coop mode or without a publisher. The async publish is run through
	/// TaskHelper.ExecuteSyncTask, and a publishing failure is only logged, never stopping the
	/// import.
	/// </summary>
	private void PublishFailedMessageState(GMailMessage? message, string sourceId, string reason)
	{
		if (!configuration.IsCoop)
		{
			return;
		}

		var publisher = GetSyncStatePublisher();
		if (publisher == null)
		{
			return;
		}

		try
		{
			var syncId = configuration.MaasSettings?.SyncId;
			// The RFC822 Message-ID is used when a message exists; otherwise the source ID stands
			// in for it.
			TaskHelper.ExecuteSyncTask(() =>
				publisher.PublishFailedMessageStateAsync(statusText, _userConfiguration.ImportName,
					message?.Rfc822MessageId ?? sourceId, sourceId, syncId, message?.Subject, message?.EmailDate, reason));
		}
		catch (Exception ex)
		{
			Logger.Warn(ex, "Failed to publish failed message state for {SourceId}", sourceId);
		}
	}

	private void SendBatch(List<string> ids, IDbAccess dbAccess, IUserStatistics statistics)
	{
		Logger.Debug("Sending batch of size {IdsCount}", ids.Count);

		// For groups send the messages individually
		var results = SendIndividualMail(ids, statistics, out var metaData);
		Logger.Debug("Processing results");
		// Mail and chat results are processed separately but share the same metadata list.
		ItemResultsHelper.ProcessResults(configuration, dbAccess, statistics, results.mailResults, MessageType.Mail, metaData, statusText);
		ItemResultsHelper.ProcessResults(configuration, dbAccess, statistics, results.chatResults, MessageType.Chat, metaData, statusText);
	}

	/// <summary>
	/// Labels are applied before the Gmail API send. ExtraDetail is overwritten with the message's
	/// own Detail.
	/// </summary>
	private BatchResult SendIndividualMail(GMailMessage gmailMessage, FailedItemRetry? failedItemRetry)
	{
		Logger.Trace("Send individual GMailMessage. Message with ID: {MessageGuid} and Message-ID: {MessageRfc822MessageId}",
			gmailMessage.Guid, gmailMessage.Rfc822MessageId);

		_gmailLabelsManager.ApplyLabels(gmailMessage);

		var batchResult = ((GoogleMailService)gMailService).SendIndividualMail(gmailMessage, _gmailService, failedItemRetry);
		batchResult.ExtraDetail = gmailMessage.Detail;

		return batchResult;
	}

	private BatchResult SendMailToGroupIndividdually(GMailMessage gmailMessage, FailedItemRetry? failedItemRetry)
	{
		var urlString = StringUtil.IsValidEmail(statusText)
			? $"https://www.googleapis.com/upload/groups/v1/groups/{statusText}/archive?uploadType=media"
			: $"https://www.googleapis.com/upload/groups/v1/groups/{statusText}@{configuration.GMailDomain}/archive?uploadType=media";
		Logger.Debug("Group POST Url: {Url}", urlString);

		var batchResult = ((GoogleMailService)gMailService).SendMailToGroup(gmailMessage.Guid, urlString, gmailMessage.DataStream, 0, failedItemRetry);
		batchResult.ExtraDetail = gmailMessage.Detail;
		return batchResult;
	}

	/// <summary>
	/// Returns mail and chat results separately and, through messages, metadata for every message
	/// that was built, whether or not its send succeeded.
	/// </summary>
	private (List<BatchResult> mailResults, List<BatchResult> chatResults)
		SendIndividualMail(IEnumerable<string> ids, IUserStatistics statistics, out List<IImportMessage> messages)
	{
		List<BatchResult> chatResults = [];
		List<BatchResult> mailResults = [];
		var metaData = new List<IImportMessage>();

		// Groups have to be processed sequnetially, each message is sent as a single HTTP Multipart POST
		if (_userConfiguration.ObjectType == UserType.GROUP)
		{
			Logger.Debug("Sending group messages individually using multipart HTTP POSTs");

			foreach (var id in ids)
			{
				try
				{
					var gMailMessage = CreateGMailMessage(statistics, id, out var isChat, out var failedItemRetry);
					// A using over a null value is allowed, so the null check can sit inside it.
					using (gMailMessage)
					{
						if (gMailMessage == null)
						{
							Logger.Debug("Unable to create group GMail message for ID = '{Id}'. Skipping...", id);
							if (isChat)
							{
								chatResults.Add(new BatchResult(id, ItemResult.RESULT_FAILURE, "Unable to create group GMail message", null, null));
							}
							else
							{
								mailResults.Add(new BatchResult(id, ItemResult.RESULT_FAILURE, "Unable to create group GMail message", null, null));
							}

							continue;
						}

						// Metadata is recorded before sending, so a failed send still appears in
						// metaData.
						metaData.Add(new ImportMessage { Guid = gMailMessage.Guid, MessageSize = gMailMessage.MessageSize });
						var sw = Stopwatch.StartNew();
						try
						{
							var batchResult = SendMailToGroupIndividdually(gMailMessage, failedItemRetry);

							if (isChat)
							{
								chatResults.Add(batchResult);
							}
							else
							{
								mailResults.Add(batchResult);
							}

							sw.Stop();
							var thisMs = sw.ElapsedMilliseconds;
							_importTimes += thisMs;
							_messagesImported++;
							Logger.Debug("Id: {MGuid}. Imported in: {ThisMs} ms. Current average {TotalMs / messages} ms", gMailMessage.Guid, thisMs, _importTimes / _messagesImported);
						}
						finally
						{
							if (sw.IsRunning)
							{
								sw.Stop();
							}
						}
					}

					if (configuration.GoogleEmailMigrationDelay > 0)
					{
						// Joining the current thread with a timeout acts as a sleep of that many
						// milliseconds between messages.
						Thread.CurrentThread.Join(configuration.GoogleEmailMigrationDelay);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Error while trying to send group GMail message ID = '{Id}'", id);
					// Exceptions here are always recorded in the mail list, even for chat items.
					mailResults.Add(new BatchResult(id, ItemResult.RESULT_FAILURE, "Unable to create group GMail message", string.Empty, null));
				}
			}

			Logger.Debug("Messages sent, processing results");
			messages = metaData;
			return (mailResults, chatResults);
		}

		Logger.Debug("Sending messages individually");

		// Values from 1 to 100 are used as configured; anything else, such as 0 or 150, falls back
		// to 10 threads.
		var threadCountConfigured = configuration.GoogleEmailImportThreadCount >= 1 && configuration.GoogleEmailImportThreadCount <= 100;
		var threadCount = threadCountConfigured ? configuration.GoogleEmailImportThreadCount : 10;
		// Potentially make simultaneous requests to API
		List<BatchResult> mailResultsTmp = [];
		List<BatchResult> chatResultsTmp = [];
		Parallel.ForEach(ids, new ParallelOptions { MaxDegreeOfParallelism = threadCount }, id =>
		{
			var sw = Stopwatch.StartNew();
			try
			{
				using var gMailMessage = CreateGMailMessage(statistics, id, out var isChat, out var failedItemRetry);
				if (gMailMessage == null)
				{
					Logger.Debug("Unable to create GMail message for ID = '{Id}'. Skipping...", id);
					lock (_lockObjectResults)
					{
						// A message that could not be built always goes to the mail list,
						// regardless of isChat.
						mailResultsTmp.Add(new BatchResult(id, ItemResult.RESULT_FAILURE, "Unable to create GMail message", string.Empty, null));
					}

					PublishFailedMessageState(null, id, "Unable to create GMail message");
				}
				else
				{
					lock (_lockObjectExceptForMailItem)
					{
						metaData.Add(new ImportMessage { Guid = gMailMessage.Guid, MessageSize = gMailMessage.MessageSize });
					}

					var batchResult = SendIndividualMail(gMailMessage, failedItemRetry);
					// Fatal results that carry detail text are published as failed in Coop mode.
					if (batchResult.Fatal && !string.IsNullOrEmpty(batchResult.ExtraDetail))
					{
						Logger.Trace("Fatal error while sending individual GMailMessage: {ResultExtraDetail}. Message: {MMailItemTitleText}", batchResult.ExtraDetail, gMailMessage.MailItem?.Title?.Text);
						PublishFailedMessageState(gMailMessage, gMailMessage.Guid, batchResult.ExtraDetail);
					}

					// A scope error escapes the loop body, so Parallel.ForEach stops and throws an
					// AggregateException that ProcessMessages handles. This message's result is
					// never added to either list.
					if (batchResult.Fatal && !string.IsNullOrEmpty(batchResult.ExtraDetail) && batchResult.ExtraDetail!.Contains("client not authorized for any of the scopes requested"))
					{
						throw new GoogleScopeException();
					}

					lock (_lockObjectResults)
					{
						if (isChat)
						{
							chatResultsTmp.Add(batchResult);
						}
						else
						{
							mailResultsTmp.Add(batchResult);
						}
					}

					sw.Stop();
					var thisMs = sw.ElapsedMilliseconds;
					// Interlocked keeps the shared totals consistent across worker threads. The
					// average below reads them without a lock, so it is only approximate.
					_ = Interlocked.Add(ref _importTimes, thisMs);
					_ = Interlocked.Increment(ref _messagesImported);
					// _messagesImported is at least 1 here because it was just incremented, so the
					// division is defined.
					Logger.Debug("Id: {0}. Imported in: {1} ms. Current average {2} ms", gMailMessage.Guid, thisMs, _importTimes / _messagesImported);
				}
			}
			finally
			{
				if (sw.IsRunning)
				{
					sw.Stop();
				}
			}

			// The delay applies per worker after each ID, including failed ones, so total
			// throughput still scales with the thread count.
			if (configuration.GoogleEmailMigrationDelay > 0)
			{
				Thread.CurrentThread.Join(configuration.GoogleEmailMigrationDelay);
			}
		});

		// Runs only after every iteration has finished, so no lock is needed for the merge.
		chatResults.AddRange(chatResultsTmp);
		mailResults.AddRange(mailResultsTmp);
		Logger.Debug("Messages sent, processing results");

		messages = metaData;
		return (mailResults, chatResults);
	}
}
