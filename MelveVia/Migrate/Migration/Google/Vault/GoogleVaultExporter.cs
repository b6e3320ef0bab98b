/*
 * Exports one user's mail, chats and Drive files through Google Vault and passes the downloaded
 * archives on to the migration pipeline. ProcessBody takes a global named mutex for the mailbox
 * and clears old matters and exports. It then builds a Vault search query for each content kind
 * and calls EmailVaultExport, passing ProcessMessageStreams or ProcessDocumentStreams as the
 * callback for each processed export. The message callback decrypts each archive and unpacks its
 * inner zip entries into temporary files before processing them. The document callback keeps the
 * current archive in mZipFile, so the monitor can later pull single entries back out through
 * GetStream and GetZipStream. Process waits on the semaphore manager's timers after the body
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.EmailArchive;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using NLog;
using Google.Apis.Vault.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Vault
{
    /// <summary>
    /// GoogleVaultExporter
    /// </summary>
    public partial class GoogleVaultExporter
        : IDisposable
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly Logger mLog = LogManager.GetLogger("GoogleVaultExporter");

        /// <summary>
        /// configuration
        /// </summary>
        private readonly Configuration mConfiguration;

        /// <summary>
        /// userConfiguration
        /// </summary>
        private readonly UserConfiguration mUserConfiguration;

        /// <summary>
        /// userStatistics
        /// </summary>
        private readonly IUserStatistics mUserStatistics;

        /// <summary>
        /// monitor
        /// </summary>
        private readonly IImportMonitor mMonitor;

        /// <summary>
        /// mailboxName
        /// </summary>
        private readonly string mMailboxName;

        /// <summary>
        /// emailAddress
        /// </summary>
        private readonly string mEmailAddress;

        /// <summary>
        /// taskName
        /// </summary>
        private readonly string mTaskName;

        /// <summary>
        /// mutexName
        /// </summary>
        private readonly string mMutexName;

        /// <summary>
        /// requestManager
        /// </summary>
        private readonly IGoogleVaultRequestManager mRequestManager;

        /// <summary>
        /// mGoogleVaultService
        /// </summary>
        private readonly IGoogleVaultService mGoogleVaultService;

        /// <summary>
        /// mVaultExportSearchQueryBuilder
        /// </summary>
        private readonly IVaultExportSearchQueryBuilder mVaultExportSearchQueryBuilder;
        
        /// <summary>
        /// mailArchiveExporter
        /// </summary>
        private readonly IMailArchiveExporter mMailArchiveExporter;

        /// <summary>
        /// documentExporterFactory
        /// </summary>
        private readonly IGoogleVaultDocumentExporterFactory mDocumentExporterFactory;

        /// <summary>
        /// vaultDbAccess
        /// </summary>
        private readonly IGoogleVaultDbAccess mVaultDbAccess;

        /// <summary>
        /// itemFailureHandler
        /// </summary>
        private readonly IGoogleVaultItemExportFailureHandler mItemFailureHandler;
        
        /// <summary>
        /// exportFileProcessorFactory
        /// </summary>
        private readonly IGoogleVaultExportFileProcessorFactory mExportFileProcessorFactory;

        /// <summary>
        /// exportFileProcessorCommon
        /// </summary>
        private readonly IGoogleVaultExportFileProcessorCommon mExportFileProcessorCommon;

        /// <summary>
        /// zipFile
        /// </summary>
        private ZipFile mZipFile;

        /// <summary>
        /// vaultSemaphoreManager
        /// </summary>
        private readonly IVaultSemaphoreManager mVaultSemaphoreManager;

        /// <summary>
        /// disposed
        /// </summary>
        private bool mDisposed;

        /// <summary>
        /// destinationFolderProcessor
        /// </summary>
        private IDestinationFolderProcessor mDestinationFolderProcessor;

        /// <summary>
        /// GoogleVaultExporter
        /// </summary>
        public GoogleVaultExporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics userStatistics, string domain, IImportMonitor monitor)
        {
            // The monitor is not checked and may be null; every later use in this class goes
            // through a null-conditional or an explicit null check.
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(userConfiguration, "userConfiguration");
            ThrowIf.Argument.IsNull(userStatistics, "userStatistics");
            ThrowIf.Argument.IsEmpty(domain, "domain");

            mConfiguration = configuration;
            mUserConfiguration = userConfiguration;
            mUserStatistics = userStatistics;
            mMonitor = monitor;

            // The export name doubles as the mailbox name, and the email address is built from it
            // and the domain.
            mMailboxName = userConfiguration.ExportName;
            mEmailAddress = EmailAddressUtil.GetEmail(mMailboxName, domain);
            // Gives one lock name per application and mailbox, so runs for the same mailbox in the
            // same application are serialized; e.g. application "App" and mailbox "user1" give
            // "Global\CTS-GoogleVaultExportMutex-App-user1".
            mMutexName = GetMutexName(mConfiguration, mMailboxName);
            // Example: ExportName "a" and ImportName "b" give "a_b". The request manager uses this
            // key, and so do the matter deletion log and SendMatters.
            mTaskName = userConfiguration.ExportName + "_" + userConfiguration.ImportName;


            // The same admin account backs both the Vault service and the storage service built
            // below.
            string adminEmail = mConfiguration.GoogleExportAdminName;

            // This single Vault service instance is handed to the request manager, so matter and
            // export calls and the connection test go through the same service.
            mGoogleVaultService = new GoogleVaultService(mConfiguration, adminEmail, true);
            // The storage service is not kept in a field; only the export file processor common
            // receives it.
            var googleStorageService = new GoogleStorageService(mConfiguration, adminEmail, true);
            mVaultExportSearchQueryBuilder = new VaultExportSearchQueryBuilder();
            // One database access object is shared by the request manager and the export file
            // processor common.
            mVaultDbAccess = new GoogleVaultDbAccess(mConfiguration);

            // The semaphore manager always comes from the factory, in both constructors; Process
            // waits on its timers at the end.
            mVaultSemaphoreManager = VaultSemaphoreManagerFactory.GetVaultSemaphoreManager(configuration);

            mRequestManager = new GoogleVaultRequestManager(
                mConfiguration,
                mTaskName,
                mEmailAddress,
                mGoogleVaultService,
                mVaultDbAccess,
                mVaultSemaphoreManager);

            mMailArchiveExporter = new MailArchiveExporter(mConfiguration, mUserConfiguration, mUserStatistics, mMonitor);

            mDocumentExporterFactory =
                new GoogleVaultDocumentExporterFactory(mConfiguration, mUserConfiguration);

            
            // Failures are recorded against the import name, not the task name.
            mItemFailureHandler = new GoogleVaultItemExportFailureHandler(mConfiguration, mUserStatistics, userConfiguration.ImportName);
            
            mExportFileProcessorCommon = new GoogleVaultExportFileProcessorCommon(mConfiguration, mUserConfiguration, googleStorageService, mVaultDbAccess);
            // Processors created by this factory share the same common download and decrypt helper
            // that this class also calls directly.
            mExportFileProcessorFactory = new GoogleVaultExportFileProcessorFactory(mExportFileProcessorCommon);
        }

        /// <summary>
        /// GoogleVaultExporter
        /// </summary>
        public GoogleVaultExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            string domain,
            IImportMonitor monitor,
            IGoogleVaultService vaultService,
            IVaultExportSearchQueryBuilder vaultExportSearchQueryBuilder,
            IGoogleVaultRequestManager requestManager,
            IMailArchiveExporter mailArchiveExporter,
            IGoogleVaultDocumentExporterFactory documentExporterFactory,
            IGoogleVaultDbAccess vaultDbAccess,
            IGoogleVaultItemExportFailureHandler itemFailureHandler,
            IGoogleVaultExportFileProcessorFactory exportFileProcessorFactory,
            IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            // Overload for supplying every collaborator from outside. Apart from the monitor, each
            // one must be non-null and the domain non-empty.
            ThrowIf.Argument.IsNull(configuration, "configuration");
            ThrowIf.Argument.IsNull(userConfiguration, "userConfiguration");
            ThrowIf.Argument.IsNull(userStatistics, "userStatistics");
            ThrowIf.Argument.IsEmpty(domain, "domain");
            ThrowIf.Argument.IsNull(vaultService, "vaultService");
            ThrowIf.Argument.IsNull(vaultExportSearchQueryBuilder, "vaultExportSearchQueryBuilder");
            ThrowIf.Argument.IsNull(requestManager, "requestManager");
            ThrowIf.Argument.IsNull(mailArchiveExporter, "mailArchiveExporter");
            ThrowIf.Argument.IsNull(documentExporterFactory, "documentExporterFactory");
            ThrowIf.Argument.IsNull(vaultDbAccess, "vaultDbAccess");
            ThrowIf.Argument.IsNull(itemFailureHandler, "itemFailureHandler");
            ThrowIf.Argument.IsNull(exportFileProcessorFactory, "exportFileProcessorFactory");
            ThrowIf.Argument.IsNull(exportFileProcessorCommon, "exportFileProcessorCommon");

            mConfiguration = configuration;
            mUserConfiguration = userConfiguration;
            mUserStatistics = userStatistics;
            mMonitor = monitor;
            
            // Unlike the other collaborators, the semaphore manager cannot be injected and is
            // taken from the factory here too.
            mVaultSemaphoreManager = VaultSemaphoreManagerFactory.GetVaultSemaphoreManager(configuration);

            mGoogleVaultService = vaultService;
            mVaultExportSearchQueryBuilder = vaultExportSearchQueryBuilder;
            mRequestManager = requestManager;
            mMailArchiveExporter = mailArchiveExporter;
            mDocumentExporterFactory = documentExporterFactory;
            mVaultDbAccess = vaultDbAccess;
            mItemFailureHandler = itemFailureHandler;
            mExportFileProcessorFactory = exportFileProcessorFactory;
            mExportFileProcessorCommon = exportFileProcessorCommon;
            // Mailbox name, email, mutex name and task name are derived exactly as in the first
            // constructor, so both overloads lock and key the work the same way.
            mMailboxName = mUserConfiguration.ExportName;
            mEmailAddress = EmailAddressUtil.GetEmail(mMailboxName, domain);
            mMutexName = GetMutexName(mConfiguration, mMailboxName);
            mTaskName = userConfiguration.ExportName + "_" + userConfiguration.ImportName;
        }

        /// <summary>
        /// Process
        /// </summary>
        public void Process()
        {
            // The timer wait is reached only if ProcessBody returns normally; it is given 70000 -
            // 8000 = 62000, in whatever unit WaitOnTimersCompleting uses.
            ProcessBody();
            mVaultSemaphoreManager.WaitOnTimersCompleting(70000 - 8000);
        }

        #region IDisposable
        /// <summary>
        /// Dispose
        /// </summary>        
        public void Dispose()
        {
            // Standard dispose pattern; the finalizer call is suppressed because disposal has
            // already happened.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!mDisposed)
            {
                if (disposing)
                {
                    // Only the mail archive exporter is released here.
                    mMailArchiveExporter?.Dispose();
                }

                // Indicate that the instance has been disposed.
                mDisposed = true;
            }
        }
        #endregion

        #region TestVaultConnection
        /// <summary>
        /// TestVaultConnection
        /// </summary>
        internal void TestVaultConnection()
        {
            // Delegates directly to the Vault service's connection test.
            mGoogleVaultService.TestConnection();
        }
        #endregion

        #region ProcessBody
        /// <summary>
        /// ProcessBody
        /// </summary>
        private void ProcessBody()
        {
            try
            {
                // Everything inside runs while holding the mailbox mutex, requested with waitTime
                // -1. Any exception is caught below and rethrown as GoogleExporterException.
                MutexLocker.LockAndExecute(() =>
                {
                    // Removes matters and exports left for this task before new ones are created,
                    // so each run starts from an empty set.
                    mRequestManager.DeleteExistingMattersAndExportsForUser();
                    // The finally block runs the cleanup deletion even when an export throws,
                    // unless the preserve setting is on.
                    try
                    {
                        if (mUserConfiguration.ProcessMail)
                        {
                            // Chats are exported only when mail processing is on as well, and
                            // before mail. They use the "MAIL" corpus with an is:chat filter.
                            if (mConfiguration.GoogleExportMigrateChats)
                            {
                                // Example: term "from:x" gives "from:x AND is:chat", and an empty
                                // term gives "is:chat". An archive backup during deprovisioning
                                // then appends " AND label:^deleted".
                                var chatSearchQueryBuilder = new StringBuilder(mConfiguration.GoogleVaultExportChatSearchTerm);

                                if (chatSearchQueryBuilder.Length > 0)
                                {
                                    chatSearchQueryBuilder.Append(" AND is:chat");
                                }
                                else
                                {
                                    chatSearchQueryBuilder.Append("is:chat");
                                }

                                if (mConfiguration.IsDeprovisioningArchiveBackup)
                                {
                                    chatSearchQueryBuilder.Append(" AND label:^deleted");
                                }

                                // Each export run gets its own processor from the factory.
                                IGoogleVaultExportFileProcessor chatExportFileProcessor = mExportFileProcessorFactory.GetExportFileProcessor();
                                EmailVaultExport(
                                    chatExportFileProcessor,
                                    mConfiguration.ChatMessagesFromDate,
                                    mConfiguration.ChatMessagesToDate,
                                    "MAIL",
                                    chatSearchQueryBuilder.ToString(),
                                    VaultMigrationType.Chat,
                                    ProcessMessageStreams);
                            }

                            // The mail query adds -is:chat, so chat and mail exports do not
                            // overlap; an empty term gives just "-is:chat".
                            var mailSearchQueryBuilder = new StringBuilder(mConfiguration.GoogleVaultExportMailSearchTerm);

                            if (mailSearchQueryBuilder.Length > 0)
                            {
                                mailSearchQueryBuilder.Append(" AND -is:chat");
                            }
                            else
                            {
                                mailSearchQueryBuilder.Append("-is:chat");
                            }

                            // Uses the same archive backup flag as the chat query, so both queries
                            // are narrowed in the same way.
                            if (mConfiguration.IsDeprovisioningArchiveBackup)
                            {
                                mailSearchQueryBuilder.Append(" AND label:^deleted");
                            }

                            // A new processor, separate from the one used for chats.
                            IGoogleVaultExportFileProcessor exportFileProcessor = mExportFileProcessorFactory.GetExportFileProcessor();
                            EmailVaultExport(
                                exportFileProcessor,
                                mConfiguration.EmailFromDate,
                                mConfiguration.EmailToDate,
                                "MAIL",
                                mailSearchQueryBuilder.ToString(),
                                VaultMigrationType.Mail,
                                ProcessMessageStreams);
                        }

                        if (mUserConfiguration.ProcessDocuments)
                        {
                            // The top-level destination folder is provisioned, and the stored
                            // folder ids are processed, before any Drive content is exported.
                            FolderUtils.ProcessTopLevelFolder(
                                mConfiguration,
                                mMonitor,
                                mUserStatistics,
                                mUserConfiguration,
                                DocumentLocationType.Document);
                            mMonitor?.ProcessStoredIds(mUserStatistics, MessageType.ProvisionUserOneDriveFolders, null);

                            // Example: an empty term gives "owner:me" and "x" gives "x AND
                            // owner:me". Only owned files are queried.
                            var driveSearchQueryBuilder = new StringBuilder(mConfiguration.GoogleVaultExportDriveSearchTerm);

                            if (driveSearchQueryBuilder.Length > 0)
                            {
                                driveSearchQueryBuilder.Append(" AND owner:me");
                            }
                            else
                            {
                                driveSearchQueryBuilder.Append("owner:me");
                            }

                            // Drive uses IsDeprovisioningMode, a different flag from the archive
                            // backup flag used for mail, and limits results to trashed files.
                            if (mConfiguration.IsDeprovisioningMode)
                            {
                                driveSearchQueryBuilder.Append(" AND in:trash");
                            }

                            IGoogleVaultExportFileProcessor exportFileProcessor = mExportFileProcessorFactory.GetExportFileProcessor();
                            EmailVaultExport(
                                exportFileProcessor,
                                mConfiguration.DocumentsFromDate,
                                mConfiguration.DocumentsToDate,
                                "DRIVE",
                                driveSearchQueryBuilder.ToString(),
                                VaultMigrationType.Drive,
                                ProcessDocumentStreams);
                        }
                    }
                    finally
                    {
                        // Deletes the matters and exports created by this run unless the
                        // configuration asks to keep them; this runs on success and on failure.
                        if (!mConfiguration.GoogleVaultExportPreserveMattersOnCompletion)
                        {
                            mLog.Info("Matter Deletion Requested for {ImportUserId}", mTaskName);
                            mRequestManager.DeleteExistingMattersAndExportsForUser();
                        }
                    }
                    // Reached only when every export and the cleanup finished without throwing.
                    mVaultDbAccess.SendMatters(mTaskName);
                }, mutexName: mMutexName, waitTime: -1);
            }
            catch (Exception ex)
            {
                // Any failure, including mutex or cleanup errors, is logged and rethrown as
                // GoogleExporterException carrying only the message text.
                mLog.Warn(ex, "Failed Vault Exporting, {Message}", ex.Message);
                throw new GoogleExporterException(ex.Message);
            }
        }
        #endregion

        #region ProcessMessageStreams
        /// <summary>
        /// ProcessMessageStreams
        /// </summary>
        private void ProcessMessageStreams(
            IGoogleVaultExportFileProcessor exportFileProcessor,
            ProcessedExportInfo processedExportInfo,
            bool isArchiveMessages)
        {
            // The flag arrives as isArchiveMessages and is passed on below as isChat.
            string messageTypeName = MessageIdHelper.GetMessageTypeName(isArchiveMessages);
            mLog.Info(
                "Process {ItemType} for: {ExportInfoName}, Stream Count: {ExportInfoArchiveFilesCount}",
                messageTypeName,
                processedExportInfo.Name,
                processedExportInfo.ArchiveFiles.Count);

            // Counts archives for log lines only; it advances after an archive is fully processed.
            int archiveStreamCounter = 1;

            // Largest archive files first; a file with no size counts as 0 and sorts last.
            var archiveFiles = processedExportInfo.ArchiveFiles
                .OrderByDescending(af => af.File.Size.GetValueOrDefault());

            foreach (VaultArchiveFileModel vaultArchiveFileModel in archiveFiles)
            {
                // Both the downloaded file and the opened crypto stream are disposed at the end of
                // each iteration. Any IOException in the iteration is caught below and rethrown as
                // a new IOException with the object name and size. Other exceptions propagate
                // unchanged and stop the loop.
                try
                {
                    using VaultEncryptedExportFile mEncryptedDownloadedArchiveFile = mExportFileProcessorCommon.DownloadVaultExportFile(
                        vaultArchiveFileModel.Export,
                        vaultArchiveFileModel.File, true);

                    using VaultEncryptedExportFile? openedArchiveFile
                        = mExportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(
                            mEncryptedDownloadedArchiveFile);

                    // A missing opened file or stream is logged and the archive is skipped,
                    // without throwing.
                    if (openedArchiveFile?.Stream is not null)
                    {
                        // Holds the extracted entry files so the finally block can dispose any
                        // that processing did not reach.
                        List<VaultEncryptedExportFile> openedMailContentFiles = new();

                        try
                        {
                            mLog.Debug(
                                "Processing zip archive stream: {ArchiveStreamCounter}, Length: {OpenedArchiveFileStreamLength}",
                                archiveStreamCounter,
                                openedArchiveFile.Stream.Length);

                            // Every entry is first copied out to its own crypto-backed temporary
                            // file, which deletes itself on dispose. The outer zip is closed
                            // before any content is processed.
                            using (var zipFile = new ZipFile(openedArchiveFile.Stream))
                            {
                                mLog.Debug("Zip entry count: {ZipFileCount}", zipFile.Count);

                                foreach (ZipEntry mailContentsZip in zipFile)
                                {
                                    mLog.Debug("Processing zip entry: {EntryName}", mailContentsZip.Name);

                                    VaultEncryptedExportFile? mailContent = exportFileProcessor.ExtractMailContentZipStream(
                                        zipFile: zipFile,
                                        entry: mailContentsZip,
                                        backingFileOperation: BackingFileOperation.CreateCryptoStreamThatDeletesOnDispose);

                                    // Entries the processor cannot extract come back null and are
                                    // only logged.
                                    if (mailContent is not null)
                                    {
                                        openedMailContentFiles.Add(mailContent);
                                    }
                                    else
                                    {
                                        mLog.Warn("Zip entry: {EntryName} is not a valid file!", mailContentsZip.Name);
                                    }
                                }
                            }

                            int encryptedExportFileCounter = 1;

                            // Each extracted file is disposed right after processing, even if
                            // processing throws. The finally block further down disposes the whole
                            // list again, which covers files the loop never reached.
                            foreach (VaultEncryptedExportFile openedMailContentFile in openedMailContentFiles)
                            {
                                try
                                {
                                    mLog.Debug(
                                        "Processing {ItemType} encrypted stream: {EncryptedExportFileCounter}, File: {EncryptedExportFileBackingFilePath}",
                                        messageTypeName,
                                        encryptedExportFileCounter,
                                        openedMailContentFile.BackingFilePath);

                                    // The chat flag tells the processor which kind of content it
                                    // is handling; results go through the shared user statistics
                                    // and mail archive exporter.
                                    exportFileProcessor.ProcessMailContentZipStream(
                                        mUserStatistics,
                                        mMailArchiveExporter,
                                        processedExportInfo,
                                        openedMailContentFile,
                                        isChat: isArchiveMessages);

                                    mLog.Debug(
                                        "Processed {ItemType} encrypted stream: {EncryptedExportFileCounter}, File: {EncryptedExportFileBackingFilePath}",
                                        messageTypeName,
                                        encryptedExportFileCounter,
                                        openedMailContentFile.BackingFilePath);
                                }
                                finally
                                {
                                    openedMailContentFile.Dispose();
                                }

                                encryptedExportFileCounter++;
                            }

                            mLog.Debug("Processed zip archive stream: {ArchiveStreamCounter}", archiveStreamCounter);

                            archiveStreamCounter++;
                        }
                        catch (Exception ex)
                        {
                            // Logged here and rethrown; an IOException is then rewrapped by the
                            // outer handler.
                            mLog.Warn(ex, "Unexpected exception processing mbox archive from stream. {ExMessage}", ex.Message);
                            throw;
                        }
                        finally
                        {
                            foreach (VaultEncryptedExportFile openedMailContentFile in openedMailContentFiles)
                            {
                                openedMailContentFile.Dispose();
                            }
                        }
                    }
                    else
                    {
                        mLog.Warn(
                            "Stream for DownloadedArchiveFile: {DownloadedEncryptedArchiveFileBackingFilePath} is NULL",
                            mEncryptedDownloadedArchiveFile.BackingFilePath);
                    }
                }
                catch (IOException ex)
                {
                    string message =
                        $"Error allocating disk space for file {vaultArchiveFileModel.File.ObjectName}, {vaultArchiveFileModel.File.Size} bytes were required: {ex.Message}";
                    mLog.Error(ex, message);
                    throw new IOException(message);
                }
            }

            // Runs once, after all archives are processed, and only if no exception stopped the
            // loop.
            WriteProcessedExportInfoErrors(processedExportInfo);
        }
        #endregion

        #region ProcessDocumentStreams
        /// <summary>
        /// ProcessDocumentStreams
        /// </summary>
        private void ProcessDocumentStreams(
            IGoogleVaultExportFileProcessor exportFileProcessor,
            ProcessedExportInfo processedExportInfo,
            bool isArchiveMessages)
        {
            try
            {
                // Registers GetStream so the monitor can fetch a document's content later through
                // GetZipStream.
                if (mMonitor != null)
                {
                    // Set the source stream getter
                    mMonitor.SourceStreamGetter = new DisposableStreamGetter(GetStream);
                }

                // The destination folder processor is created only when a documents destination
                // path is set; otherwise the field keeps its current value, null on a fresh
                // instance.
                if (!string.IsNullOrEmpty(mUserConfiguration.DocumentsDestinationPath))
                {
                    var factory = DIProvider.Resolve<IDestinationFolderProcessorFactory>();
                    mDestinationFolderProcessor = factory.GetProcessor(mConfiguration, mUserConfiguration, mMonitor, mUserStatistics);
                }

                // Same ordering as for messages: largest first, and files with no size last.
                var archiveFiles = processedExportInfo.ArchiveFiles
                   .OrderByDescending(af => af.File.Size.GetValueOrDefault());

                foreach (VaultArchiveFileModel vaultArchiveFileModel in archiveFiles)
                {
                    try
                    {
                        using VaultEncryptedExportFile mEncryptedDownloadedArchiveFile = mExportFileProcessorCommon.DownloadVaultExportFile(
                            vaultArchiveFileModel.Export,
                            vaultArchiveFileModel.File, true);

                        using VaultEncryptedExportFile? openedArchiveFile
                            = mExportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(
                                mEncryptedDownloadedArchiveFile);

                        if (openedArchiveFile?.Stream is not null)
                        {
                            mLog.Debug("Processing zip archive stream");

                            // Replaces mZipFile for each archive. GetZipStream always reads
                            // entries from the archive most recently opened here.
                            mZipFile = new ZipFile(openedArchiveFile.Stream);

                            foreach (ZipEntry vaultEntry in this.mZipFile)
                            {
                                // Encrypted zip entries are skipped without logging or counting.
                                if (!vaultEntry.IsCrypted)
                                {
                                    this.ProcessDocumentZipEntry(vaultEntry);
                                }
                            }

                            // Permission ids stored during this archive are processed before the
                            // next archive starts.
                            mMonitor?.ProcessStoredIds(
                                mUserStatistics,
                                MessageType.ProvisionUserOneDrivePermissions);
                        }
                        else
                        {
                            mLog.Warn(
                                "Stream for DownloadedArchiveFile: {OpenedArchiveFileBackingFilePath} is NULL",
                                openedArchiveFile.BackingFilePath);
                        }
                    }
                    catch (IOException ex)
                    {
                        // Any IOException in this archive is rewrapped with the object name and
                        // required size, and stops the loop.
                        string message =
                            $"Error allocating disk space for file {vaultArchiveFileModel.File.ObjectName}, {vaultArchiveFileModel.File.Size} bytes were required: {ex.Message}";
                        mLog.Error(ex, message);
                        throw new IOException(message);
                    }
                    catch (Exception ex) when (!(ex is ThreadJoinTimeoutIsOverException) && !(ex.InnerException is FailMigrationException))
                    {
                        // Other exceptions are logged and the loop moves on to the next archive.
                        // The filter lets ThreadJoinTimeoutIsOverException, and exceptions whose
                        // inner exception is FailMigrationException, escape to the outer catch.
                        mLog.Error(ex);
                    }
                }
            }
            catch (Exception ex) {
                // Logged and rethrown; the Drive error handling below is then skipped.
                mLog.Warn(ex, "Unexpected exception processing google vault archive from stream. {ExMessage}", ex.Message);
                throw;
            }

            // Runs only after every archive has been handled.
            HandleDriveedErrors(processedExportInfo);
        }
        #endregion

        #region WriteProcessedExportInfoErrors
        /// <summary>
        /// WriteProcessedExportInfoErrors
        /// </summary>
        private void WriteProcessedExportInfoErrors(ProcessedExportInfo processedExportInfo)
        {
            // Logs all message errors as one JSON warning; nothing is logged when the collection
            // is null.
            if (processedExportInfo.MessageErrors != null)
            {
                string json = JsonConvert.SerializeObject(processedExportInfo.MessageErrors);
                mLog.Warn("Vault Errors {Errors}", json);
            }
        }
        #endregion

        #region ProcessDocumentZipEntry
        /// <summary>
        /// ProcessDocumentZipEntry
        /// </summary>
        private void ProcessDocumentZipEntry(ZipEntry documentEntry)
        {
            // Logs the entry and shows it in the user status, then builds a result record keyed by
            // the entry name.
            mLog.Info("Processing vault archive entry: {EntryName}", documentEntry.Name);
            mUserStatistics.UpdateStatus("Processing Vault Archive, File: " + documentEntry.Name, MigrationState.LocalDiskExport);

            // Example: entry "docs/a.pdf" with ImportName "u1" gives id "docs/a.pdf_u1".
            string documentId = documentEntry.Name + "_" + this.mUserConfiguration.ImportName;
            // The result is created before the try block so the catch can save it as an error.
            ItemResultExport result = ItemExporterBase.GetItemResultExport(mConfiguration, documentId, mUserConfiguration.ImportName, MessageType.ProvisionUserOneDrivePermissions);
            result.Details = string.Format("Path: {0}", documentEntry.Name);

            try
            {
                // If this check throws, the catch counts a failure and saves the error like any
                // other export failure.
                MemoryUtils.CheckMemoryAvailableToPerformOperation(mConfiguration, mLog, documentId);

                using IGoogleVaultDocumentExporter documentExporter = this.mDocumentExporterFactory.CreateExporter(documentId);
                    
                // A true result saves the result, counts a success and notifies the monitor. A
                // false result records neither success nor failure.
                if (documentExporter.ProcessDocument(documentEntry, mUserStatistics, dbAccess: null, mDestinationFolderProcessor))
                {
                    result.Save();
                    this.mUserStatistics.DocumentExportSuccess++;

                    this.mMonitor?.CheckImport(documentId, 0, mUserStatistics, MessageType.ProvisionUserOneDrivePermissions);
                    mLog.Debug("File exported: {EntryName}", documentEntry.Name);
                }
            }
            catch (Exception ex)
            {
                // Every exception counts as a failure and is saved on the result. Only the two
                // cases below are rethrown; all others are swallowed, so the next entry is still
                // processed.
                this.mUserStatistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(result, documentId, MessageType.ProvisionUserOneDrivePermissions, ex);

                if (ex is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                // If we failed trying to wait for retry to complete, the inner exception would be the fail exception.
                if (ex.InnerException is FailMigrationException _)
                {
                    throw;
                }
            }
        }
        #endregion

        #region HandleDriveedErrors
        /// <summary>
        /// HandleDriveedErrors
        /// </summary>
        private void HandleDriveedErrors(ProcessedExportInfo processedExportInfo)
        {
            // Does nothing when the error list is null or empty.
            if (processedExportInfo.DriveErrors?.Any() == true)
            {
                foreach (DriveCSVError driveError in processedExportInfo.DriveErrors)
                {
                    // Errors without a document id are only logged, because the failure handler
                    // rejects an empty id.
                    if (string.IsNullOrWhiteSpace(driveError.DocumentId))
                    {
                        mLog.Warn("Export failed for 'Unknown Document Id', Reason: {ErrorErrorDescription}", driveError.ErrorDescription);
                    }
                    else
                    {
                        // Handle failed files with document id's
                        string description = $"Export failed for {driveError.DocumentId}, Reason: {driveError.ErrorDescription}";
                        mLog.Warn(description);
                        // The failure is recorded against the import user id configured in the
                        // handler.
                        this.mItemFailureHandler.HandleFailure(driveError.DocumentId, MessageType.ProvisionUserOneDrivePermissions, errorMessage:description);
                    }
                }
            }
        }
        #endregion

        #region GetMutexName
        /// <summary>
        /// GetMutexName
        /// </summary>
        private static string GetMutexName(Configuration config, string mailboxAddress)
        {
            // The "Global\" prefix places the mutex in the global namespace on Windows, so it is
            // shared across sessions on the same machine.
            return string.Format(@"Global\CTS-GoogleVaultExportMutex-{0}-{1}", config.ApplicationName, mailboxAddress);
        }
        #endregion

        #region GetStream
        /// <summary>
        /// GetStream
        /// </summary>
        /// <seealso cref="DisposableStreamGetterOptions"/>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // GetZipStream delegate exposed so SourceStream may find the read/write offset values out of 
            //   InternalDocument, (which is set at the time a source stream for specific document is needed)
            return new SourceStream(GetZipStream);
        }
        #endregion

        #region GetZipStream
        /// <summary>
        /// GetZipStream
        /// </summary>
        /// <seealso cref="ResettableCryptoStream"/>
        /// <exception cref="GoogleVaultExportException"></exception>
        public ResettableCryptoStream GetZipStream(InternalDocument document, long from = 0, long to = 0)
        {
            // Called with the document whose StreamLocation holds the entry index in the current
            // archive.
            ThrowIf.Argument.IsNull(document, nameof(document));

            mLog.Trace("Getting the zip index for document {documentId}", document.FileName);

            // Fails if no document archive has been opened yet on this instance.
            if (mZipFile == null)
            {
                throw new GoogleVaultExportException("Could not get the stream for the zip file");
            }

            // StreamLocation must parse as an integer, e.g. "3" selects entry 3.
            if(!int.TryParse(document.StreamLocation, out int index))
            {
                throw new GoogleVaultExportException($"Could not parse the Zip index from the Internal Document idx: [{document.StreamLocation}] for id: [{document.Id}]");
            }

            // Rejects an index larger than the entry count.
            if (mZipFile.Count < index)
            {
                throw new GoogleVaultExportException("Zip index is invalid");
            }

            ZipEntry zipEntry = mZipFile[index];

            // This process requires we allow the CryptoStream to be reset because it will be buffered in chunk sizes based
            //  on BufferLength, and occasionally turn around no seek backwards further than the buffered zone.
            ResettableCryptoStream toReturn = mExportFileProcessorCommon.GetEncryptedExtractedZipStream(
                zipFile: mZipFile,
                entry: zipEntry,
                backingFileOperation: BackingFileOperation.CreateRetreivedTempFile).Stream;
            
            // Only the stream is returned; extraction uses a retrieved temp file as the backing
            // file.
            return toReturn;
        }
        #endregion
    }
}
