/*
 * Exports one user's Google Takeout data from a cloud storage bucket. Process takes a machine-wide
 * named mutex, lists the bucket objects under the export prefix and the user's address, and keeps
 * the wanted ones as a manifest list. It then downloads and processes each item: loose mbox files
 * go to the mail archive exporter, and the first zip is read for "Takeout/archive_browser.html" to
 * build the folder tree. Every other zip has its mail and drive entries exported, and non-zip
 * files are exported as single documents. The zipFile field holds whichever archive is open at the
 * moment, and ProcessMail, ProcessDrive and GetZipStream all read it; GetZipStream is reached
 * through the monitor's SourceStreamGetter. topLevelFolder, exportedFolders and the
 * folder-hierarchy flag carry state from the manifest zip to the zips that follow.
 */
namespace MelveVia.Migrate.Migration.Google.Takeout
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using MelveVia.Migrate.Common;
  using MelveVia.Migrate.Common.DI;
  using MelveVia.Migrate.Common.Exceptions;
  using MelveVia.Migrate.Migration.Core;
  using MelveVia.Migrate.Migration.Core.CustomExceptions;
  using MelveVia.Migrate.Migration.Core.EmailArchive;
  using MelveVia.Migrate.Migration.Core.Interfaces;
  using MelveVia.Migrate.Migration.Google.CloudStorage;
  using ICSharpCode.SharpZipLib.Zip;

  /// <summary>
  /// Implements IDisposable only to dispose the mail archive exporter; each ZipFile it opens is
  /// disposed by its own using block.
  /// </summary>
  public class GoogleTakeoutExporter : IDisposable
  {
    /// <summary>
    /// Passed as the third argument to the mail archive exporter's ProcessStream for every mbox
    /// stream, whether it comes from a loose file or from a zip entry.
    /// </summary>
    public const string MIGRATION = "Migration";

    /// <summary>
    /// Fallback value written to configuration.OrphanedItemsFolder when the manifest zip has no
    /// archive_browser.html and no top-level folder was created.
    /// </summary>
    public const string ORPHANED_FILES_PATH = "OrphanedItems";

    // ReSharper disable once InconsistentNaming
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("GoogleTakeoutExporter");

    /// <summary>
    /// Shared with the collaborators and also written to: the first constructor stores the resolved
    /// temp path in it, and manifest processing can set OrphanedItemsFolder.
    /// </summary>
    private readonly Configuration configuration;

    private readonly UserConfiguration userConfiguration;

    private readonly IUserStatistics userStatistics;

    private readonly IImportMonitor _exportMonitor;

    /// <summary>
    /// Built from ExportName and the domain; it forms the second segment of the bucket search
    /// prefix.
    /// </summary>
    private readonly string exportAsUserEmail;

    /// <summary>
    /// One name per application and export user, so two exports of the same user on one machine run
    /// one after the other.
    /// </summary>
    private readonly string _mutexName;

    /// <summary>
    /// Per-identity subdirectory that receives downloaded bucket files; it is created during
    /// construction.
    /// </summary>
    private readonly string localTempFilePath;

    private readonly IMailArchiveExporter _mailArchiveExporter;

    private readonly IGoogleTakeoutDocumentExporterFactory _documentExporterFactory;

    private readonly IGoogleTakeoutExportFileProcessorCommon _exportFileProcessorCommon;

    /// <summary>
    /// Set only when documents are processed; otherwise null is passed on to the document exporters
    /// and to the orphaned-folder fallback.
    /// </summary>
    private InternalDocument topLevelFolder;

    /// <summary>
    /// Null before the first folder export. Each ProcessFolders call receives the current map and
    /// replaces it with its result, so folders from later zips are added to the ones already
    /// exported.
    /// </summary>
    private Dictionary<string, string> exportedFolders;

    /// <summary>
    /// Stays null when the listing returns nothing, and ProcessGmailFiles treats null as "nothing
    /// to export". Items are marked IsProcessed as they are handled, so the final loop skips them.
    /// </summary>
    private List<GoogleTakeoutUserBucketFilesManifestItem> projectBucketFilesManifest;

    /// <summary>
    /// Reassigned by each using block that opens an archive. Between those blocks it still refers
    /// to the last, already disposed, archive.
    /// </summary>
    private ZipFile zipFile;

    private bool disposed = false;

    /// <summary>
    /// Only the first constructor sets it, and only when DocumentsDestinationPath is configured;
    /// otherwise null is handed to every CreateExporter call.
    /// </summary>
    private IDestinationFolderProcessor _documentDestinationProcessor;

    /// <summary>
    /// Starts true and is set to false once the manifest zip turns out to have no
    /// archive_browser.html. It is never set back to true, so every later zip then adds folders
    /// from its own contents.
    /// </summary>
    private bool _folderHierarchyFoundInArchive = true;

    /// <summary>
    /// Builds its own collaborators from configuration. The monitor is not checked for null, which
    /// is why every later use of it goes through a null test.
    /// </summary>
    public GoogleTakeoutExporter(
      Configuration configuration,
      UserConfiguration userConfiguration,
      IUserStatistics userStatistics,
      string domain,
      IImportMonitor monitor)
    {
      ThrowIf.Argument.IsNull(configuration, nameof (configuration));
      ThrowIf.Argument.IsNull(userConfiguration, nameof (userConfiguration));
      ThrowIf.Argument.IsNull(userStatistics, nameof (userStatistics));
      ThrowIf.Argument.IsEmpty(domain, nameof (domain));
      this.configuration = configuration;
      this.userConfiguration = userConfiguration;
      this.userStatistics = userStatistics;
      this._exportMonitor = monitor;
      var userName = userConfiguration.ExportName;
      // The export identity is ExportName, while the temp directory below is named from
      // ImportName.
      this.exportAsUserEmail = EmailAddressUtil.GetEmail(userName, domain);
      this._mutexName = CreateExclusiveMutexName(this.configuration, userName);
      var serviceAccountEmail = this.configuration.GoogleCloudStorageServiceAccountEmailExport;
      // The storage service is given the export service account, a true flag and the export name.
      // Only the file processor built below uses it.
      IGoogleStorageService googleStorageService = new GoogleStorageService(
        this.configuration,
        serviceAccountEmail,
        true,
        userConfiguration.ExportName);

      this._mailArchiveExporter = new MailArchiveExporter(this.configuration, this.userConfiguration,
        this.userStatistics, this._exportMonitor);

      this._documentExporterFactory = new TakeoutDocumentExporterFactory(this.configuration,
        this.userConfiguration);
      this._exportFileProcessorCommon = new GoogleTakeoutExportFileProcessorCommon(configuration, this.userConfiguration,
        googleStorageService);

      // The configured location is used when present. Otherwise a "t" folder is made at the root
      // of the system drive; for example, a system folder of C:\Windows\system32 gives root C:\
      // and base C:\t.
      if (!string.IsNullOrEmpty(this.configuration.GoogleTakeoutTemporaryLocalStorageExport))
      {
        this.localTempFilePath =
          this.ResolveTempFilePath(this.configuration.GoogleTakeoutTemporaryLocalStorageExport);
      }
      else
      {
        var rootDirectory = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
        var defaultExportTemporaryPath = Path.Combine(rootDirectory, "t");
        if (!Directory.Exists(defaultExportTemporaryPath))
        {
          Directory.CreateDirectory(defaultExportTemporaryPath);
        }
        this.localTempFilePath = ResolveTempFilePath(defaultExportTemporaryPath);
        // The resolved per-user directory, identity segment included, is written back to the
        // shared configuration for later readers of this setting.
        this.configuration.GoogleTakeoutTemporaryLocalStorageExport = this.localTempFilePath;
      }

      if (!string.IsNullOrEmpty(userConfiguration.DocumentsDestinationPath))
      {
        // The destination processor is taken from the DI container only when a documents
        // destination path is set.
        var destFactory = DIProvider.Resolve<IDestinationFolderProcessorFactory>();
        _documentDestinationProcessor = destFactory.GetProcessor(configuration, userConfiguration, monitor, userStatistics);
      }
    }

    /// <summary>
    /// Used when collaborators are supplied from outside; this overload sets no document
    /// destination processor.
    /// </summary>
    public GoogleTakeoutExporter(
      Configuration configuration,
      UserConfiguration userConfiguration,
      IUserStatistics userStatistics,
      string domain,
      IImportMonitor monitor,
      IMailArchiveExporter mailArchiveExporter,
      IGoogleTakeoutDocumentExporterFactory documentExporterFactory,
      IGoogleTakeoutExportFileProcessorCommon exportFileProcessorCommon)
    {
      // Unlike the first constructor, this one also rejects null collaborators. The monitor is
      // still allowed to be null.
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));
      ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
      ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
      ThrowIf.Argument.IsEmpty(domain, nameof(domain));
      ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
      ThrowIf.Argument.IsNull(documentExporterFactory, nameof(documentExporterFactory));
      ThrowIf.Argument.IsNull(exportFileProcessorCommon, nameof(exportFileProcessorCommon));
      this.configuration = configuration;
      this.userConfiguration = userConfiguration;
      this.userStatistics = userStatistics;
      this._exportMonitor = monitor;
      this._mailArchiveExporter = mailArchiveExporter;
      this._documentExporterFactory = documentExporterFactory;
      this._exportFileProcessorCommon = exportFileProcessorCommon;

      var userName = this.userConfiguration.ExportName;
      this.exportAsUserEmail = EmailAddressUtil.GetEmail(userName, domain);
      this._mutexName = CreateExclusiveMutexName(this.configuration, userName);
      // Same default base as the first constructor, but it neither pre-creates the "t" folder nor
      // writes the result back to configuration. Directory.CreateDirectory inside
      // ResolveTempFilePath creates any missing parent folders anyway.
      this.localTempFilePath = this.ResolveTempFilePath(
        string.IsNullOrEmpty(this.configuration.GoogleTakeoutTemporaryLocalStorageExport)
          ? Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "t")
          : this.configuration.GoogleTakeoutTemporaryLocalStorageExport);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Standard dispose pattern. Only the mail archive exporter is released, and a repeated call
    /// returns at once because of the disposed flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (this.disposed)
      {
        return;
      }

      if (disposing)
      {
        this._mailArchiveExporter?.Dispose();
      }

      this.disposed = true;
    }

    /// <summary>
    /// For mailbox users the identity combines ImportName with the import domain through the
    /// helper; for other types it is the bare ImportName. The identity is sanitised and appended,
    /// so base C:\t and sanitised id X give C:\t\X, which is created if it is missing.
    /// </summary>
    private string ResolveTempFilePath(string storageLocation)
    {
      var identity = this.userConfiguration.ObjectType == UserType.mailbox
        ? AsUserEmailHelper.ImportExportAsEmailAddress(this.userConfiguration.ImportName, this.configuration.ImportDomain)
        : this.userConfiguration.ImportName;

      storageLocation = Path.Combine(storageLocation, StringUtil.SanitiseUserId(identity));
      if (!Directory.Exists(storageLocation))
      {
        Directory.CreateDirectory(storageLocation);
      }

      return storageLocation;
    }
    

    private string CreateExclusiveMutexName(Configuration config, string exportUsername)
    {
      // The Global\ prefix places the mutex in the machine-wide Windows namespace, so the lock
      // applies across sessions as well as processes.
      return $@"Global\Orbis-GoogleTakeOutExportMutex-{config.ApplicationName}-{exportUsername}";
    }

    public void Process()
    {
      ProcessExport();
    }

    /// <summary>
    /// Any failure, including one from acquiring the lock, is logged and rethrown as a
    /// GoogleExporterException that carries only the original message.
    /// </summary>
    private void ProcessExport()
    {
      try
      {
        // Only allow one of these objects (google user based) to run on this machine (across all instances)
        MutexLocker.LockAndExecute(() =>
        {
          // A fresh storage client is created and initialised for each run, inside the lock.
          var storageClient = new GoogleCloudStorageService(this.configuration, true,
            null);
          storageClient.Init();
          // The order is required: this call fills projectBucketFilesManifest, and the next call
          // does nothing while that list is null.
          this.ProcessDriveFiles(storageClient);
          this.ProcessGmailFiles(storageClient);
          // Completion is reported only when both steps finished without throwing.
          _exportMonitor?.PostExportComplete(this.userStatistics);
        }, this._mutexName, -1);

      }
      catch (Exception ex)
      {
        // ReSharper disable once TemplateIsNotCompileTimeConstantProblem
        logger.Error(ex, "Failed Takeout Exporting, {Message}", ex.Message);
        throw new GoogleExporterException(ex.Message);
      }
    }

    private string GetTakeoutUserBucketSearchPrefix()
    {
      // For example, prefix P and address E give the search prefix "P/E".
      return this.configuration.GoogleTakeoutBucketPrefixExport + "/" + this.exportAsUserEmail;
    }

    /// <summary>
    /// Passes the helper's quarantine test for the name to the bool overload, which decides whether
    /// to skip.
    /// </summary>
    private bool IsAdminQuarantineMBox(string filename)
    {
      var isAdminQuarantineMbox = GoogleTakeoutHelper.IsAdminQuarantineMBox(filename);

      return this.IsAdminQuarantineMBox(isAdminQuarantineMbox);
    }

    /// <summary>
    /// Returns true to skip. A quarantine mbox is skipped when AlwaysProcessQuarantineMbox is off.
    /// It is also skipped when that setting is on but the import platform is Google Vault. Only a
    /// quarantine mbox with the setting on and a non-Vault platform returns false, and
    /// non-quarantine files always return false.
    /// </summary>
    private bool IsAdminQuarantineMBox(bool isAdminQuarantineMbox)
    {
      var skipItemBasedOnAdminQuarantineTest = false;

      if (isAdminQuarantineMbox && this.configuration.MigrationPlatformImport.IsGoogleVaultImport() && this.configuration.GoogleTakeoutAlwaysProcessQuarantineMbox)
      {
        logger.Warn("Process Quarantine Mbox is enabled, but destination is Google Vault - we cannot process this file as a file - skipping");
        skipItemBasedOnAdminQuarantineTest = true;
      }

      if (isAdminQuarantineMbox && this.configuration.GoogleTakeoutAlwaysProcessQuarantineMbox == false)
       {
         skipItemBasedOnAdminQuarantineTest = true;
       }

      return skipItemBasedOnAdminQuarantineTest;
    }



    /// <summary>
    /// Despite its name this only lists and classifies bucket objects; nothing is downloaded here.
    /// When the listing is null or empty it returns early and leaves the manifest list null.
    /// </summary>
    private void ProcessDriveFiles(GoogleCloudStorageService googleCloudStorageClient)
    {
      // We are only interested in migrating potential email MBOX, or ZIPs (Drive archives). We can ignore the manifest file and the actual directory.
      logger.Info("Fetching Takeout Bucket file list");

      this.userStatistics.UpdateStatus("Fetching Takeout Bucket file list");
      var bucketFilesObjects = googleCloudStorageClient.ListObjects(
        this.GetTakeoutUserBucketSearchPrefix(), false);

      if (bucketFilesObjects == null || bucketFilesObjects.Any() == false)
      {
        logger.Warn("No bucket items were found for bucket prefix {bucketprefix}", this.GetTakeoutUserBucketSearchPrefix());
        return;
      }

      this.projectBucketFilesManifest = new List<GoogleTakeoutUserBucketFilesManifestItem>();

      foreach (var bucketFileObject in bucketFilesObjects)
      {
        // Quarantine mboxes that would be skipped never enter the manifest list, so no later step
        // sees them.
        if (this.IsAdminQuarantineMBox(bucketFileObject.Id))
        {
          continue;
        }
        // Size is left unset here because the listing does not supply it; it is fetched per item
        // just before processing.
        var manifestItem = new GoogleTakeoutUserBucketFilesManifestItem {
         FileName = bucketFileObject.Id,
         ContentHash = bucketFileObject.GetHash(),
         IsZipFile = bucketFileObject.Id.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase),
         SourceURL = bucketFileObject.Url,
         LocalFileName = Path.Combine(this.localTempFilePath, this.GetSourceFileName(bucketFileObject.Id)),
         IsFirstZipFile = bucketFileObject.Id.EndsWith("-001.zip"),
         IsProcessed = false,
        };

        // An .mbox object becomes a Mail item only when mail is enabled and the file is wanted.
        // Otherwise it falls through to the drive test, which decides whether it is kept at all.
        if (bucketFileObject.Id.EndsWith(".mbox", StringComparison.InvariantCultureIgnoreCase) && userConfiguration.ProcessMail && GoogleTakeoutHelper.IsWantedMboxFile(manifestItem.FileName, configuration.GoogleTakeoutIncludedMboxFiles))
        {
          manifestItem.TypeContents.Add(GoogleTakeoutMigrationType.Mail);
          this.projectBucketFilesManifest.Add(manifestItem);
        }
        else if (GoogleTakeoutHelper.IsWantedDriveFile(manifestItem, configuration.GoogleTakeoutAlwaysProcessQuarantineMbox))
        {
          this.projectBucketFilesManifest.Add(manifestItem);
        }
      }
      // The count is of kept items, not of listed objects, since skipped and unwanted ones were
      // never added.
      logger.Trace("Found {NumberOfBucketItems} items in the bucket {Bucket} with prefix {Prefix}",
        this.projectBucketFilesManifest?.Count ?? 0,
        configuration.GoogleCloudStorageBucketNameExport,
        configuration.GoogleTakeoutBucketPrefixExport);
    }

    /// <summary>
    /// Returns the last path segment. "a/b/c.zip" gives "c.zip" and "a/" gives "a", while "///"
    /// splits into nothing and the whole name is returned unchanged.
    /// </summary>
    private string GetSourceFileName(string objectName)
    {
      if (!objectName.Contains("/")) return objectName;
      string[] split = objectName.Split("/", StringSplitOptions.RemoveEmptyEntries);
      if (split.Length == 0) return objectName;
      return split?[split.Length - 1] ?? objectName;
    }
    /// <summary>
    /// The bucket contains a single Takeout operation. All zip files found are parts of this export for <see cref="exportAsUserEmail"/>.
    /// We need to parse the "Takeout/archive_browser.html" manifest file to determine a definitive list of folders.
    /// Once we have the definitive list, we can process each zip file (or drive and mail within the same zip file).
    /// </summary>
    private void ProcessGmailFiles(GoogleCloudStorageService googleCloudStorageClient)
    {
      // some zip files will contain both Drive and Mail, so we need to process each... but, we need to know what the identity source of "mail" is - somewhere at this level.
      if (this.projectBucketFilesManifest == null)
      {
        // A null list means the listing found no objects, so there is nothing to download.
        logger.Info("No bucket files to process for user {exportUsername}", this.exportAsUserEmail);
        return;
      }

      if (userConfiguration.ProcessMail)
      {
        // Loose (non-zip) mbox items are handled first. The exportFile overload marks them
        // processed, so the final loop skips them.
        foreach (var bucketItem in this.projectBucketFilesManifest.Where(x =>
                   x.TypeContents.Contains(GoogleTakeoutMigrationType.Mail) && !x.IsZipFile))
        {
          // A null result or null stream leaves the item unprocessed, so the final loop picks it
          // up again.
          var exportFile = this._exportFileProcessorCommon.DownloadTakeoutExportFile(bucketItem, false);
          if (exportFile?.Stream != null)
          {
            // The stream is rewound before the mail exporter reads it from the start.
            exportFile.Stream.Reset();
            this.ProcessBucketZipItem(exportFile, bucketItem);
          }
        }
      }

      if (userConfiguration.ProcessDocuments)
      {
        // The top-level folder must exist before the manifest zip is processed, because the
        // folders it yields are created under it.
        this.topLevelFolder = FolderUtils.ProcessTopLevelFolder(configuration, this._exportMonitor, userStatistics,
          userConfiguration, DocumentLocationType.document);

        // the first zip file is the manifest file, so we process that first
        var manifestBucketFile = this.projectBucketFilesManifest.FirstOrDefault(x => x.IsFirstZipFile);
        // Prefers the "-001.zip" part; if there is none, the first zip in listing order is used.
        if (manifestBucketFile == null)
        {
          manifestBucketFile = this.projectBucketFilesManifest.FirstOrDefault(x => x.IsZipFile);
        }

        if (manifestBucketFile == null)
        {
          // With documents enabled and no zip in the bucket the whole export fails; ProcessExport
          // wraps this exception like any other.
          throw new GoogleExporterException("No zip files could be found, so cannot continue here.");
        }

        // The manifest zip is fully processed here, folders, mail and drive alike, and marked
        // processed, so it is not handled a second time.
        this.ProcessBucketManifestItem(manifestBucketFile);
        this.DeleteLocalBucketFile(manifestBucketFile);
      }

      // Handles everything still unprocessed: the remaining zips, plus non-zip files, which are
      // exported as documents.
      foreach (var bucketItem in this.projectBucketFilesManifest.Where(x => x.IsProcessed == false))
      {
        // ONLY getting the size if needed - storage search doesn't yield size and cost a slow hit per item for this same value.
        var cloudModelObject = googleCloudStorageClient.GetCloudStorageObject(bucketItem.FileName);
        if (cloudModelObject != null)
        {
          // Size is taken from a per-item metadata lookup and stays unset when the object lookup
          // returns null.
          bucketItem.Size = cloudModelObject.Length;
        }
        this.ProcessBucketZipItem(bucketItem);
        if (bucketItem.IsZipFile)
        {
          // Only local zip copies are deleted here. Mbox copies are removed inside ProcessMbox.
          this.DeleteLocalBucketFile(bucketItem);
        }
      }
    }
    
    /// <summary>
    /// The manifest will build the folders required for the following files in the bucket based on "/Takeout/archive_browser.html".
    /// </summary>
    private void ProcessBucketManifestItem(GoogleTakeoutUserBucketFilesManifestItem itemToProcess)
    {
      var exportFile = this._exportFileProcessorCommon.DownloadTakeoutExportFile(itemToProcess, false);
      // The manifest zip is required whenever documents are processed, so an unreadable stream
      // stops the export.
      if (exportFile.Stream == null || exportFile.Stream.CanRead == false)
      {
        throw new GoogleExporterException("Unable to read file stream for manifest file.");
      }

      logger.Info("Processing Takeout Manifest File");
      this.userStatistics.UpdateStatus("Processing Takeout Manifest File");

      // Assigning the field lets ProcessMail, ProcessDrive and GetZipStream reach this archive
      // while the using block is open.
      using (this.zipFile = new ZipFile(exportFile.Stream))
      {
        var manifestEntry = this.zipFile.GetEntry("Takeout/archive_browser.html");

        if (manifestEntry == null)
        {
          // first the top level folder to be the filename
          var manifestFile = this.topLevelFolder?.FileName ?? ORPHANED_FILES_PATH;
          // Turning this off makes each later zip with drive content export folders from its own
          // contents as well.
          _folderHierarchyFoundInArchive = false;
          
          logger.Debug("No manifest file found. Directory will be built from zip contents - setting OrphanedItemsFolder to {orphanedItemsFolder}", manifestFile);
          this.configuration.OrphanedItemsFolder = manifestFile;

          // then grab all zip folders instead of manifest
        }
        else
        {
          logger.Debug("Manifest file found. Directory will be built from manifest listings");
        }

        IEnumerable<string> folders;
        if (_folderHierarchyFoundInArchive)
        {
          // The manifest entry is copied to an encrypted backing file and parsed from there; the
          // list of every folder it names comes from that parse.
          using (var manifestFile = this._exportFileProcessorCommon.GetEncryptedExtractedZipStream(zipFile,
                   manifestEntry, BackingFileOperation.CopyToFile))
          {
            folders = GoogleTakeoutManifestHelper.GetAllFolders(
              GoogleTakeoutManifestHelper.ParseTakeoutManifest(manifestFile.Stream));
          }
        }
        else
        {
          // otherwise process /drive for */drive/**
          folders = GoogleTakeoutHelper.GetFoldersFromZip(this.zipFile);
        }

        // our top level folder should already exist in the organisational hierarchy, so we don't need to create a folder for it..
        if (folders != null && folders.Any())
        {
          // Folders get the manifest entry's timestamp as their modified time, or the current UTC
          // time when no manifest entry exists.
          ExportFoldersInThisList(folders, manifestEntry?.DateTime ?? DateTime.UtcNow);
        }

        // if it has mail, process it - the mail are processed in a single blob, either: this mail file, other files (mbox)in the zip file, or the other mbox files in the bucket
        if (this.userConfiguration.ProcessMail && GoogleTakeoutHelper.ZipContainsMailFiles(zipFile))
        {
          // Mail runs before drive, and both read the same open archive.
          this.ProcessMail();
        }

        // if it has drive, process it (drive contains a folder for every exported drive file regardless of whether the drive item is shared or owned by the export user)
        if (GoogleTakeoutHelper.ZipContainsDriveFiles(this.zipFile))
        {
          // here we can find files based on ownership or based on sharing
          this.ProcessDrive();
        }
      }

      // The item is marked processed only when all of the above finished without throwing.
      itemToProcess.IsProcessed = true;
    }

    /// <summary>
    /// Zip files are downloaded and processed for both mail and drive content.
    /// It doesn't matter if it's the file contains Drive items that are owned by this user, or if the file is just drive items shared with the user.
    /// Non zip files are exported as single drive files.
    /// </summary>
    private void ProcessBucketZipItem(GoogleTakeoutUserBucketFilesManifestItem itemToProcess)
    {
      TakeoutEncryptedExportFile exportFile;
      logger.Info("Downloading bucket file {itemToProcessFileName}", itemToProcess.FileName);
      this.userStatistics.UpdateStatus("Downloading bucket file " + itemToProcess.FileName);

      // Zips are downloaded and opened here. If the download yields no stream the method ends
      // without processing, and the item stays unprocessed.
      if (itemToProcess.IsZipFile)
      {
        exportFile = this._exportFileProcessorCommon.DownloadTakeoutExportFile(itemToProcess, false);
        if (exportFile?.Stream != null)
        {
          ProcessBucketZipItem(exportFile, itemToProcess);
          return;
        }
      }
      else if (this.userConfiguration.ProcessDocuments)
      {
        // Then this is the drive file to migrate - so make it the same as when we migrate Drive from Google APIS
        if( this._exportMonitor != null) _exportMonitor.SourceStreamGetter = GetStream;
        // Non-zip items are exported only when documents are enabled; otherwise they are left
        // unprocessed.
        this.ExportDriveFile(itemToProcess);
        if( this._exportMonitor != null) this._exportMonitor.ProcessStoredIds(this.userStatistics, MessageType.Drive);
      }
    }

    private void ProcessBucketZipItem(TakeoutEncryptedExportFile exportFile,
      GoogleTakeoutUserBucketFilesManifestItem itemToProcess)
    {
      // Starts from the manifest item's type. For zips it is replaced below by the result of
      // checking the archive's entries.
      var itemToProcessContainsMails = itemToProcess.ContainsGoogleTakeoutMigrationType(GoogleTakeoutMigrationType.Mail);
      if (exportFile.Stream == null)
      {
        logger.Info("Could not fetch the bucket file {bucketItemId}", itemToProcess.FileName);
        return;
      }

      var statusMessage = $"Processing bucket file {itemToProcess.FileName}";
      logger.Info(statusMessage);
      this.userStatistics.UpdateStatus(statusMessage);

      // if we are processing mail, then read the whole file and store it.
      if (this.userConfiguration.ProcessMail & itemToProcessContainsMails && !itemToProcess.IsZipFile)
      {
        // ProcessMbox deletes the local backing file afterwards, even when it fails.
        this.ProcessMbox(exportFile, itemToProcess.LocalFileName);
      }

      if (itemToProcess.IsZipFile)
      {
        logger.Debug("Processing zip archive stream");
        // Replaces the field with this archive for the mail, drive and stream callbacks below.
        using (this.zipFile = new ZipFile(exportFile.Stream))
        {
          if (this.userConfiguration.ProcessMail)
          {
            itemToProcessContainsMails = GoogleTakeoutHelper.ZipContainsMailFiles(this.zipFile);
            if (itemToProcessContainsMails)
            {
              this.ProcessMail();
            }
          }

          if (this.userConfiguration.ProcessDocuments)
          {
            var containsDrive = GoogleTakeoutHelper.ZipContainsDriveFiles(this.zipFile);
            if (containsDrive)
            {
              // When the manifest zip had no archive_browser.html, each later zip contributes its
              // own drive folders. They are merged into exportedFolders before the files inside
              // them are exported.
              if (!_folderHierarchyFoundInArchive)
              {
                var potentialAdditionalFolders = GoogleTakeoutHelper.GetFoldersFromZip(this.zipFile);
                if (potentialAdditionalFolders != null && potentialAdditionalFolders.Any())
                {
                  ExportFoldersInThisList(potentialAdditionalFolders, DateTime.Now);
                }
              }

              this.ProcessDrive();
            }
          }
        }
      }
      
      // The CanRead check skips a stream that is already closed, where Flush would otherwise be
      // called on a closed stream.
      if (exportFile.Stream != null && exportFile.Stream.CanRead)
      {
        exportFile.Stream.Flush();
        exportFile.Stream.Close();
      }
      
      // The item is marked processed even when its stream was null for a zip, because the null
      // test at the top returns before reaching this line.
      itemToProcess.IsProcessed = true;
    }

    private bool IsProcessableMailZipEntry(ZipEntry entry)
    {
      // Decides whether an mbox entry goes to the mail exporter or is exported as a plain file.
      return GoogleTakeoutHelper.IsWantedMboxFile(entry.Name, configuration.GoogleTakeoutIncludedMboxFiles);
    }

    /// <summary>
    /// Entries that are not mbox are skipped. A wanted non-quarantine mbox goes to the mail
    /// exporter, and an unwanted one is exported as a document. A quarantine mbox is skipped or
    /// exported as a document according to the bool overload; for example, with
    /// AlwaysProcessQuarantineMbox on and a non-Vault platform, the overload returns false and the
    /// file is exported as a document.
    /// </summary>
    private void ProcessMail()
     {
       try
       {
         // this zip archive contains mail files
        foreach (ZipEntry zipEntry in this.zipFile)
        {
          if (GoogleTakeoutHelper.IsMboxEntry(zipEntry) == false)
          {
            continue;
          }

          var isAdminQuarantineMbox = GoogleTakeoutHelper.IsAdminQuarantineMBox(zipEntry.Name);
          if (isAdminQuarantineMbox == false)
          {
            if (IsProcessableMailZipEntry(zipEntry))
            {
              logger.Info("Processing Mbox File: {zipEntryName}", zipEntry.Name);
              this.userStatistics.UpdateStatus("Processing Mbox File: " + zipEntry.Name);
              // Each entry's input stream is disposed before the next entry is read.
              using (var mboxStream = this.zipFile.GetInputStream(zipEntry))
              {
                this._mailArchiveExporter.ProcessStream(mboxStream, zipEntry.Name,
                  GoogleTakeoutExporter.MIGRATION, false,false);
              }
            }
            else
            {
              logger.Info("Processing Mbox File as drive file: {zipEntryName}", zipEntry.Name);
              ExportTakeoutArchiveEntry(zipEntry); // export as is (mbox), and not as a message
            }
          }
          else
          {
            if (this.IsAdminQuarantineMBox(isAdminQuarantineMbox))
            {
              logger.Info("Skipping Processing Mbox File as mail: {zipEntryName}", zipEntry.Name);
            }
            else
            {
              logger.Info("Processing Mbox File as drive file: {zipEntryName}", zipEntry.Name);
              ExportTakeoutArchiveEntry(zipEntry); // export as is (mbox), and not as a message
            }
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error(ex, "Unexpected exception processing google takeout mail. {ExMessage}", ex.Message);
        // A bare throw keeps the original stack trace for the caller's logging.
        throw;
      }
    }

    /// <summary>
    /// Passes the whole downloaded mbox stream to the mail exporter. The finally block removes the
    /// local backing file whether or not processing succeeded.
    /// </summary>
    private void ProcessMbox(TakeoutEncryptedExportFile exportFile, string backingFile)
    {
      try
      {
        if (exportFile.Stream == null)
        {
          throw new GoogleTakeoutExportException("Could not processes mbox file, no valid stream for " + exportFile.Name);
        }

        this._mailArchiveExporter.ProcessStream(exportFile.Stream, exportFile.Name,GoogleTakeoutExporter.MIGRATION,false,false);

      }
      catch (Exception ex)
      {
        logger.Error(ex, "Unexpected exception processing google takeout mail. {ExMessage}", ex.Message);
        throw;
      }
      finally
      {
        SafeFileUtils.RemoveFileSafe(backingFile);
      }
    }

    private void ProcessDrive()
    {
      try
      {
        // The getter must be set before any entry is exported, because the monitor pulls entry
        // content back through GetStream and GetZipStream.
        if( this._exportMonitor != null) this._exportMonitor.SourceStreamGetter = GetStream;

        var options = new ParallelOptions
        {
          MaxDegreeOfParallelism = 10,
        };

        // Up to ten entries are exported at once against the same zipFile and statistics objects.
        // Exceptions rethrown by ExportTakeoutArchiveEntry reach the catch below wrapped in an
        // AggregateException by Parallel.ForEach.
        Parallel.ForEach(this.zipFile.OfType<ZipEntry>(), options, this.ProcessDriveZipEntry);

        // Stored ids are processed only after every entry in the archive has been handled.
        if( this._exportMonitor != null) _exportMonitor.ProcessStoredIds(this.userStatistics, MessageType.Drive);
      }
      catch (Exception ex)
      {
        logger.Error(ex, "Unexpected exception processing google takeout drive. {ExMessage}",ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Exports a downloaded non-zip bucket file as one document. The cleaned name is taken from the
    /// local temp path and suffixed with "_" plus ImportName, and the item is marked processed only
    /// when ProcessDocument returns true.
    /// </summary>
    private void ExportDriveFile(GoogleTakeoutUserBucketFilesManifestItem userTakeoutUserBucketFile)
      {
        try
        {
          logger.Info("Processing Non Zip Takeout item: {EntryName}",
            userTakeoutUserBucketFile.LocalFileName);
          this.userStatistics.UpdateStatus("Processing Non Zip Takeout item, File: " + userTakeoutUserBucketFile.LocalFileName);
          var filename =
            GoogleTakeoutHelper.CleanTakeoutDriveFilename(
              userTakeoutUserBucketFile.LocalFileName);
          // On platforms without '/' in document names, "a/b.txt" becomes "a-b.txt"; a null or
          // empty name is left as it is.
          if (PlatformHelper.DocumentForwardSlashNotSupported(configuration))
          {
            filename = string.IsNullOrEmpty(filename) ? filename : filename.Replace('/', '-');
          }
          var sourceDocName = filename + "_" + this.userConfiguration.ImportName;
          ItemResultExport result = ItemExporterBase.GetItemResultExport(configuration, sourceDocName,
            this.userConfiguration.ImportName, MessageType.Drive);
          result.Details = $"Path: {userTakeoutUserBucketFile.LocalFileName}";
          try
          {
            // The memory check runs before the exporter is created, and anything it throws is
            // handled by the catch below like any other export failure.
            MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, sourceDocName);
            using (var exporter = this._documentExporterFactory.CreateExporter(sourceDocName, MessageType.Drive, this._documentDestinationProcessor))
            {
              if (!exporter.ProcessDocument(userStatistics, sourceDocName, userTakeoutUserBucketFile, topLevelFolder))
              {
                return;
              }

              userTakeoutUserBucketFile.IsProcessed = true;
              logger.Debug("File exported: {EntryName}", userTakeoutUserBucketFile.LocalFileName);
            }

            // The import check is reported with a size of 0 and runs only after a successful
            // ProcessDocument.
            _exportMonitor?.CheckImport(sourceDocName, 0L, userStatistics, MessageType.Drive);
          }
          catch (Exception ex)
          {
            // A failure is counted and recorded, and processing moves on to the next item. Only
            // the thread-join timeout and a FailMigrationException inside the exception are
            // rethrown to stop the export.
            this.userStatistics.DocumentExportFailure++;
            ItemExporterBase.SaveItemError(result, sourceDocName, MessageType.Drive, ex, null);
            if (ex is ThreadJoinTimeoutIsOverException || ex.InnerException is FailMigrationException)
            {
              throw;
            }
          }
        }
        catch (Exception ex)
        {
          logger.Error(ex, "Unexpected exception processing google takeout drive. {ExMessage}", ex.Message);
          throw;
        }
      }

    /// <summary>
    /// Exports one zip entry as a document. It is used for drive entries and for mbox entries that
    /// are not sent to the mail exporter, so both the drive and the mail filename cleaning are
    /// applied.
    /// </summary>
    private void ExportTakeoutArchiveEntry(ZipEntry zipEntries)
    {
      logger.Info("Processing Takeout archive entry: {EntryName}", zipEntries.Name);
      this.userStatistics.UpdateStatus("Processing Takeout Archive, File: " + zipEntries.Name);

      var filename =
        GoogleTakeoutHelper.CleanTakeoutDriveFilename(zipEntries.Name);
      filename = GoogleTakeoutHelper.CleanTakeoutMailFilename(filename);
      if (PlatformHelper.DocumentForwardSlashNotSupported(configuration))
      {
        filename = string.IsNullOrEmpty(filename) ? filename : filename.Replace('/', '-');
      }
      var sourceDocName = filename + "_" + this.userConfiguration.ImportName;

      ItemResultExport result = ItemExporterBase.GetItemResultExport(configuration, sourceDocName,
        this.userConfiguration.ImportName, MessageType.Drive);
      result.Details = $"Path: {zipEntries.Name}";
      try
      {
        MemoryUtils.CheckMemoryAvailableToPerformOperation(configuration, logger, sourceDocName);
        using (var exporter = this._documentExporterFactory.CreateExporter(sourceDocName, MessageType.Drive, this._documentDestinationProcessor))
        {
          // The open archive and the entry are passed so the exporter can read the content; a
          // false result skips the import check.
          if (!exporter.ProcessDocument(userStatistics, sourceDocName, this.zipFile, zipEntries, this.topLevelFolder))
          {
            return;
          }

          logger.Debug("File exported: {EntryName}", zipEntries.Name);
        }

        _exportMonitor?.CheckImport(sourceDocName, 0L, userStatistics, MessageType.Drive);
      }
      catch (Exception ex)
      {
        this.userStatistics.DocumentExportFailure++;
        ItemExporterBase.SaveItemError(result, sourceDocName, MessageType.Drive, ex, null);
        // As in ExportDriveFile, only these two failure kinds stop the run. Other failures are
        // counted, saved and skipped.
        if (ex is ThreadJoinTimeoutIsOverException || ex.InnerException is FailMigrationException)
        {
          throw;
        }
      }
    }

    private void ExportFoldersInThisList(IEnumerable<string> foldersList, DateTime folderModifiedDateTime)
    {
      // One folder exporter with an empty name is created per call. The map passed in is null on
      // the first call and grows on later ones.
      using (var exporter = this._documentExporterFactory.CreateExporter(string.Empty, MessageType.Folder, this._documentDestinationProcessor))
      {
        this.exportedFolders = exporter.ProcessFolders(this.userStatistics, foldersList, this._exportMonitor,
            folderModifiedDateTime, this.topLevelFolder, exportedFolders);
      } 
    }
    
    /// <summary>
    /// Cleanup failures are logged and not thrown, so a file that cannot be deleted does not stop
    /// the export.
    /// </summary>
    private void DeleteLocalBucketFile(GoogleTakeoutUserBucketFilesManifestItem userTakeoutUserBucketFile)
    {
      try
      {
        if (userTakeoutUserBucketFile == null || string.IsNullOrEmpty(userTakeoutUserBucketFile.LocalFileName))
        {
          return;
        }

        if ( SafeFileUtils.Exists(userTakeoutUserBucketFile.LocalFileName))
        {
          SafeFileUtils.RemoveFileSafe(userTakeoutUserBucketFile.LocalFileName); 
        }
      }
      catch (Exception ex)
      {
        logger.Error(ex, "Could not delete local file {filename}", userTakeoutUserBucketFile?.LocalFileName);
      }
    }

    public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
    {
      // The options argument is ignored, and GetZipStream is passed to SourceStream as the way to
      // fetch the content.
      return new SourceStream(this.GetZipStream);
    }

    public ResettableCryptoStream GetTakeoutFileStream(InternalDocument document)
    {
      logger.Trace("Getting the non-zip file stream for document {documentFileName}", document.FileName);
      // A temporary manifest item is built from the document. StreamLocation serves as both the
      // object name and the source URL, and the local copy goes into the per-user temp directory
      // under the document's file name.
      var bucketFile = new GoogleTakeoutUserBucketFilesManifestItem {
        FileName = document.StreamLocation,
        ContentHash = document.Hash,
        IsZipFile = false,
        SourceURL = document.StreamLocation,
        LocalFileName = Path.Combine(this.localTempFilePath, document.FileName),
        IsFirstZipFile = false,
        IsProcessed = false,
      };

      var bucketFileContent = this._exportFileProcessorCommon.DownloadTakeoutExportFile(bucketFile, true);
      // The downloaded file is opened as a crypto stream that deletes its backing file when
      // disposed, so the caller owns the cleanup through disposal.
      var backgroundFileContent = this._exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(bucketFileContent);


      if (backgroundFileContent.Stream != null)
      {
        return backgroundFileContent.Stream;
      }


      logger.Warn("Stream for exportFile: {exportFile} is NULL", backgroundFileContent.BackingFilePath);
      // Returns null when no stream could be opened; the warning names the backing file path.
      return default(ResettableCryptoStream);
    }

    /// <summary>
    /// A StreamLocation that parses as an integer is read as an entry index into the currently open
    /// zipFile; for example, "12" reads entry 12. Any other value, such as a bucket object name, is
    /// downloaded as a separate file. The from and to arguments are not used.
    /// </summary>
    public ResettableCryptoStream GetZipStream(InternalDocument document, long from = 0L, long to = 0L)
    {
      logger.Trace("Getting the stream for {documentFileName}", document.FileName);
      ThrowIf.Argument.IsNull(document, nameof(document));
      var isZipStream = true;
      var zipIndex= 0;
      if (!int.TryParse(document.StreamLocation, out zipIndex))
        {
  
          isZipStream = false;
        }

        if (isZipStream)
        {
          logger.Trace("Getting the zip index for document {documentFileName}", document.FileName);
          if (this.zipFile == null)
          {
            throw new GoogleTakeoutExportException("Could not get the stream for the zip file");
          }

          if (this.zipFile.Count < zipIndex)
          {
            throw new GoogleTakeoutExportException("Zip index is invalid");
          }

          // The index refers to the archive held in zipFile when this call runs, so it must happen
          // while that archive's using block is still open.
          var entry = this.zipFile[zipIndex];

          // store the zip stream 'locally' so it spools to a localTempFile thus preventing memory exceptions, will also mean all threads will use 1 stream per thread locally so no thread conflicts (as opposed to all locking and spooling from GDS directly for apparently unrelated zip items).
          var backgroundStream = this._exportFileProcessorCommon.GetEncryptedExtractedZipStream(this.zipFile, entry, BackingFileOperation.CopyToFile);
          return backgroundStream.Stream;

        }

        logger.Trace("Getting non-zip file stream for {documentFileName}", document.FileName);
        return this.GetTakeoutFileStream(document);
    }

    private void ProcessDriveZipEntry(ZipEntry zipEntry)
    {
      // Encrypted entries, directory entries and entries that the helper does not class as drive
      // content are skipped.
      if (!zipEntry.IsCrypted && GoogleTakeoutHelper.IsDriveEntry(zipEntry) && zipEntry.IsFile)
      {
        this.ExportTakeoutArchiveEntry(zipEntry);
      }
    }
  }
}
