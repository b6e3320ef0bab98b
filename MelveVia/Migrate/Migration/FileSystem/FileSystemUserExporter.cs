/*
 * Exports one user's file-system documents. It checks the user's configuration, prepares the
 * top-level folder and an Active Directory principal cache, then walks each semicolon-separated
 * root in DocumentsPath, exporting subfolders first for some platforms and collection types and
 * then files. Each item goes through ProcessFileSystemDocument, which applies document filters and
 * hands the item to a DocumentContentProcessor that shares the AD cache and an optional permission
 * cache held in fields. Files are skipped when migration history shows them already migrated,
 * unless a forced remigration applies, and most per-item errors are counted and saved rather than
 * thrown. GetFileStream serves file content, whole or as a byte range, through the wrapper
 * returned by GetStream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.FileSystem.Export;
using MelveVia.Migrate.Migration.FileSystem.Interfaces;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Windows;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem
{
    public class FileSystemUserExporter : UserExporterBase
    {
        /// <summary>
        /// Assigns the logger once, before any instance of this type is created.
        /// </summary>
        static FileSystemUserExporter()
        {
            _logger = LogManager.GetLogger(Messages.aci(-1610697924));
        }

        public FileSystemUserExporter(Configuration configuration)
            :
            base(configuration)
        {
        }

        /// <summary>
        /// Principal lookup filled by LoadUsersPermissions and handed to every
        /// DocumentContentProcessor; it is null until that method has run.
        /// </summary>
        private Dictionary<string, ActiveDirectoryPrincipal> _adCache;
        private IDestinationFolderProcessor _destinationFolderProcessor;
        /// <summary>
        /// Created only for Google imports in ProcessUserDocuments, then disposed and cleared when
        /// ProcessFileSystemDocuments ends, so it lives for a single export pass.
        /// </summary>
        private IFileSystemPermissionCache _fileSystemPermissionCache;

        /// <summary>
        /// Nothing is exported when the user cannot migrate documents or has no documents path;
        /// otherwise the configuration checks run before any folder is touched.
        /// </summary>
        protected override void ProcessAccount(IUserStatistics statistics)
        {
            if (CanMigrateUserDocuments())
            {
                CheckProceedPlatformMigration(_user, statistics);
                ProcessUserDocuments(statistics);
            }
        }

        protected override void ProcessAccountFailedItems(IUserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        private bool CanMigrateUserDocuments()
        {
            return _user.CanMigrateDocuments() && !string.IsNullOrEmpty(_user.DocumentsPath);
        }

        /// <summary>
        /// Throws ConfigurationException unless the path is set and the import platform is allowed:
        /// for Exchange web services, an unset platform or a cloud storage platform,
        /// ProcessDocuments must not be false, and every other platform is rejected outright. The
        /// checks read the _user field.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
        {
            if (string.IsNullOrEmpty(_user.DocumentsPath))
            {
                throw new ConfigurationException(Messages.aci(-1610698031));
            }

            if (_configuration.IsExchangeWsImport())
            {
                if (_user.ProcessDocuments == false)
                {
                    throw new ConfigurationException(Messages.aci(-1610698144));
                }
            }
            else if (_configuration.MigrationPlatformImport == MigrationPlatformImport.NotSet ||
                     _configuration.IsCloudStorageImport())
            {
                if (_user.ProcessDocuments == false)
                {
                    throw new ConfigurationException(Messages.aci(-1610698191));
                }
            }
            else
            {
                throw new ConfigurationException(Messages.aci(-1610697231));
            }
        }

        /// <summary>
        /// Order matters: the AD cache must be loaded before any document is processed because each
        /// DocumentContentProcessor receives it, and the permission cache must exist before
        /// ProcessFileSystemDocuments, whose finally block disposes it.
        /// </summary>
        private void ProcessUserDocuments(IUserStatistics statistics)
        {
            FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, statistics, _user, DocumentLocationType.FileSystem);

            try
            {
                LoadUsersPermissions(statistics);
            }
            catch (Exception ex)
            { 
                // Any failure while loading principals is rewrapped with only its message kept,
                // and the export of this user stops here.
                throw new FileSystemExporterException(string.Format(Messages.aci(-1610697295), ex.Message));
            }

            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                _fileSystemPermissionCache = new FileSystemPermissionCache(_configuration, _user.ExportName);
                _logger.Info(Messages.aci(-1610697393), _user.ObjectType, _user.ExportName);
            }

            statistics.UpdateStatus(Messages.aci(-1610697466), MigrationState.Discovering);

            ProcessFileSystemDocuments(statistics, _user.DocumentsPath);
        }
        /// <summary>
        /// folderPaths is a semicolon list with empty entries dropped, so "C:\a;;D:\b;" yields two
        /// roots; a null or empty value is logged and throws ConfigurationException.
        /// </summary>
        protected void ProcessFileSystemDocuments(IUserStatistics statistics, string folderPaths)
        {
            _logger.Debug(Messages.aci(-1610697501), folderPaths);

            if (string.IsNullOrEmpty(folderPaths))
            {
                _logger.Warn(Messages.aci(-1610697553));
                throw new ConfigurationException(Messages.aci(-1610697612));
            }

            var folderPathsItems = folderPaths.Split(new[] { ';' },
                StringSplitOptions.RemoveEmptyEntries);

            try
            {
                // Folders are exported as separate items only when a target platform is set or the
                // collection type is one of the two NTFS types listed; files are always exported,
                // after the folders.
                if (_configuration.MigrationPlatformImport != MigrationPlatformImport.NotSet || 
                    _configuration.DocumentsCollectionType == DocumentCollectionType.NtfsPermissionsLess ||
                    _configuration.DocumentsCollectionType == DocumentCollectionType.NtfsPermissionsPublishToUsers
                    )
                {
                    ExportUserFoldersTopDownInternal(statistics, folderPathsItems);
                }

                ExportUserFilesTopDownInternal(statistics, folderPathsItems);
            }
            finally
            {
                // Runs even when an export throws, so the permission cache never outlives this
                // pass; the null-conditional call covers passes where it was never created.
                _fileSystemPermissionCache?.Dispose();
                _fileSystemPermissionCache = null;
            }
        }

        /// <summary>
        /// Each property is read in its own try block so that every failing property is reported,
        /// not just the first, and all collected errors are joined into one
        /// FileSystemExporterException naming folderPath. A null directoryInfo yields a single
        /// error and no further checks.
        /// </summary>
        private void ValidateFolderInfo(DirectoryInfo directoryInfo, string folderPath, bool isRoot)
        {
            var validationLabel = isRoot ? Messages.aci(-1610696721) : Messages.aci(-1610697710);
            var errors = new List<string>();

            if (directoryInfo == null)
            {
                errors.Add(Messages.aci(-1610696714));
            }
            else
            {
                try
                {
                    if (string.IsNullOrEmpty(directoryInfo.FullName))
                        AddErrorEntry(Messages.aci(-1610696752), ref validationLabel, ref errors);
                }
                catch (Exception ex)
                {
                    AddErrorEntry(Messages.aci(-1610696752), ex, ref validationLabel, ref errors);
                }
                try
                {
                    if (string.IsNullOrEmpty(directoryInfo.Name))
                        AddErrorEntry(Messages.aci(-1610696797), ref validationLabel, ref errors);
                }
                catch (Exception ex)
                {
                    AddErrorEntry(Messages.aci(-1610696797), ex, ref validationLabel, ref errors);
                }
                try
                {
                    // The value is discarded; reading it forces the file system query, and any
                    // exception it raises is recorded as an error.
                    var _ = directoryInfo.LastWriteTime;
                }
                catch (Exception ex)
                {
                    AddErrorEntry(Messages.aci(-1610696770), ex, ref validationLabel, ref errors);
                }

                try
                {
                    var _ = directoryInfo.CreationTime;
                }
                catch (Exception ex)
                {
                    AddErrorEntry(Messages.aci(-1610696830), ex, ref validationLabel, ref errors);
                }
            }

            if (errors.Any())
            {
                throw new FileSystemExporterException($"{Messages.aci(-1610696815)}{folderPath}{Messages.aci(-1610696833)}{Environment.NewLine}{Messages.aci(-1610696881)}{string.Join(Environment.NewLine, errors)}");
            }
        }

        /// <summary>
        /// Removes every trailing separator, so "\\srv\share\docs\" becomes "\\srv\share\docs",
        /// then passes the result to WindowsFileUtils.EnsureUncAvailability before returning it.
        /// </summary>
        private string GetSanitizedFolderPath(string folderPath)
        {
            if (folderPath.EndsWith(Path.DirectorySeparatorChar))
            {
                folderPath = folderPath.TrimEnd(Path.DirectorySeparatorChar);
            }

            WindowsFileUtils.EnsureUncAvailability(folderPath);

            return folderPath;
        }

        /// <summary>
        /// Export users directories during top-down execution
        /// </summary>
        private void ExportUserFoldersTopDownInternal(IUserStatistics statistics, IEnumerable<string> folderPaths)
        {
            foreach (var folderPath1 in folderPaths)
            {
                // The unsanitized path stays in folderPath1 for the not-found error message.
                var folderPath = folderPath1;
                _logger.Debug(Messages.aci(-1610696889), folderPath);

                folderPath = GetSanitizedFolderPath(folderPath);

                // A missing root is saved as a folder error for this user and skipped, so the
                // remaining roots still export.
                if (!Directory.Exists(folderPath))
                {
                    _logger.Warn(Messages.aci(-1610697018), folderPath);

                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, folderPath,
                        new DirectoryNotFoundException(string.Format(Messages.aci(-1610697026), folderPath1)));
                    continue;

                }

                // The set is recreated for each root, so duplicates are detected only within one
                // root's listing.
                var processedPaths = new HashSet<string>();
                var folderPathInfo = new DirectoryInfo(folderPath);

                // A root that fails validation throws and ends the whole export, unlike a missing
                // root, which is only recorded.
                ValidateFolderInfo(folderPathInfo, folderPath, true);

                _logger.Debug(Messages.aci(-1610696905));

                foreach (var subDirectory in FolderUtils.GetDirectoryPaths(folderPath))
                {
                    var folderInfo = new DirectoryInfo(subDirectory);
                    ValidateFolderInfo(folderInfo, subDirectory, false);

                    // The target name joins the folder's full path with the user's import name;
                    // the same key is used for filtering, results and monitor checks.
                    var targetFolderPath = folderInfo.FullName + Messages.aci(-1610700511) +
                                           _user.ImportName;

                    var folderHash = HashCode.HashFileInfo(folderInfo, _configuration);

                    if (processedPaths.Contains(folderInfo.FullName))
                    {
                        _logger.Warn(Messages.aci(-1610696943), folderInfo.FullName);
                        continue;
                    }

                    processedPaths.Add(folderInfo.FullName);

                    // Folders are passed with isFolder true and are never forced to remigrate; the
                    // root DirectoryInfo goes along as the parent reference.
                    ProcessFileSystemDocument(statistics,
                        targetFolderPath,
                        folderInfo,
                        folderPathInfo,
                        true,
                        folderHash,
                        false);
                }

                // After each root, the monitor, when one is set, processes the ids it stored for
                // folders.
                if (_monitor != null)
                {
                    _monitor.ProcessStoredIds(statistics, MessageType.FileSystemFolder);
                }
            }
        }

        /// <summary>
        /// Export users files during top-down execution
        /// </summary>
        private void ExportUserFilesTopDownInternal(IUserStatistics statistics, IEnumerable<string> folderPaths)
        {
            foreach (var folderPath in folderPaths)
            {
                _logger.Debug(Messages.aci(-1610697063), folderPath);
                var folderPath1 = GetSanitizedFolderPath(folderPath);

                if (!Directory.Exists(folderPath1))
                {
                    _logger.Warn(Messages.aci(-1610696327), folderPath);

                    ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, folderPath,
                        new DirectoryNotFoundException(string.Format(Messages.aci(-1610697026), folderPath)));
                    continue;
                }
               

                // As in the folder pass, duplicate file paths are tracked per root.
                var filesPath = new HashSet<string>();
                var directoryPaths = FolderUtils.GetDirectoryPaths(folderPath1);
                var folderPathInfo = new DirectoryInfo(folderPath);

                foreach (var directoryPath in directoryPaths)
                {
                    _logger.Debug(Messages.aci(-1610697143), directoryPath, StringUtil.GetListString(_configuration.DocumentsFolderExtensions));

                    foreach (var filePath_ in FileUtils.GetFilePaths(directoryPath, _configuration.DocumentsFolderExtensions))
                    {
                        // A listed path may no longer exist by the time it is processed; such
                        // files are logged and skipped without an error result.
                        if (!File.Exists(filePath_))
                        {
                            _logger.Warn(Messages.aci(-1610697180), filePath_);
                            continue;
                        }

                        var fileInfo = new FileInfo(filePath_);

                        var targetFolderPath = fileInfo.FullName + Messages.aci(-1610700511) + _user.ImportName;

                        if (filesPath.Contains(fileInfo.FullName))
                        {
                            _logger.Warn(Messages.aci(-1610696943), fileInfo.FullName);
                            continue;
                        }

                        filesPath.Add(fileInfo.FullName);

                        var fileHash = HashCode.HashFileInfo(fileInfo, _configuration);
                        // When ForceRemigrationOverSize returns true, the history lookup is
                        // skipped and the file is exported with forced remigration. Otherwise a
                        // history hit lets ForceRemigration decide from the history path, hash and
                        // size, and a false answer records the file as already migrated and skips
                        // it. With no history, the file is exported with ha false.
                        var ha = FileUtils.ForceRemigrationOverSize(_configuration, targetFolderPath, fileInfo.Length);
                        string existingMigrationHistoryFilePath = null;
                        if (!ha && DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration,
                                _user.ImportName,
                                targetFolderPath, out existingMigrationHistoryFilePath))
                        {

                            ha = FileUtils.ForceRemigration(_configuration, fileInfo.FullName,
                                existingMigrationHistoryFilePath, fileHash, fileInfo.Length);


                            if (!ha)
                            {
                                _logger.Debug(Messages.aci(-1610696194), targetFolderPath);
                                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, targetFolderPath,
                                    _user.ImportName,
                                    MessageType.UserDocument, true, true, Messages.aci(-1610696264));
                                continue;
                            }
                        }

                        _logger.Debug(Messages.aci(-1610696317), fileInfo.FullName);

                        ProcessFileSystemDocument(statistics,
                            targetFolderPath,
                            fileInfo,
                            folderPathInfo,
                            false,
                            fileHash,
                            ha);
                    }
                }

                if (_monitor != null)
                {
                    _monitor.ProcessStoredIds(statistics,MessageType.UserDocument);
                }
            }
        }

        /// <summary>
        /// Wraps GetFileStream so that consumers pull each document's content through it.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options=null)
        {
           return new SourceStream(GetFileStream);
        }
        
        /// <summary>
        /// With from and to both zero, the file is opened for streaming; otherwise the half-open
        /// range from..to is read into memory, so to must not be less than from. When the read
        /// reaches FileSize, the buffer is trimmed: from 100, to 200 and FileSize 150 read 50 bytes
        /// and return a 50-byte stream. FileShare.ReadWrite lets the file be read while other
        /// handles have it open for writing.
        /// </summary>
        public Stream GetFileStream(InternalDocument document, long from = 0, long to = 0)
        {
            var internalInfo = new FileInfo(document.StreamLocation);

            if (from == 0 && to == 0)
            {
                return internalInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            byte[] buffer = new byte[to - from];

            using (var ff = internalInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ff.Seek(from, SeekOrigin.Begin);
                int bytesRead = ff.Read(buffer, 0, buffer.Length);

                if (from+bytesRead == document.FileSize)
                {
                    var readBytes = new byte[bytesRead];
                    Array.Copy(buffer, 0, readBytes, 0, bytesRead);
                    return new MemoryStream(readBytes);
                }
                return new MemoryStream(buffer);
            }
        }

		/// <summary>
		/// Migrates a FileSystem Document file from Source to Target. 
		/// Please exercise due diligence when updating the logic of this method
		/// </summary>
		private void ProcessFileSystemDocument(IUserStatistics statistics,
            string targetImportName,
            FileSystemInfo fileInfo,
            FileSystemInfo folderInfo, bool isFolder,
            string hash,
			bool forceRemigration = false)
        {
            // The result record is created before filtering, but an item rejected by
            // DocumentFilter.CheckDocumentRules returns without saving it or changing any
            // statistics.
            var messageType = isFolder ? MessageType.FileSystemFolder : MessageType.UserDocument;

            var result = ItemExporterBase.GetItemResultExport(_configuration, targetImportName, _user.ImportName, messageType);

            var docFilter = DocumentFilter.GetDocumentToFilter(targetImportName, _user.ImportName, isFolder, fileInfo.Name, fileInfo.GetCreationTimeUtc(), fileInfo.GetChangeTimeUtc());

            if (!DocumentFilter.CheckDocumentRules(_configuration, docFilter))
                return;

            result.Details = string.Format(Messages.aci(-1610696361), fileInfo.FullName);

            try
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, targetImportName);

                // A new processor is created for each item and receives the shared AD and
                // permission caches; a false return from ProcessDocumentContent leaves the result
                // and the statistics unchanged.
                using (var contentProcessor = new DocumentContentProcessor(_configuration, _user, targetImportName, _adCache, messageType, _destinationFolderProcessor, _fileSystemPermissionCache))
                {
                    if (contentProcessor.ProcessDocumentContent(fileInfo,statistics,folderInfo,isFolder,hash,forceRemigration))
                    {
                        result.Save(true);

                        if (isFolder)
                        {
                            statistics.DocumentFolderExportSuccess++;
                        }
                        else
                        {
                            statistics.DocumentExportSuccess++;
                        }

                        _logger.Debug(Messages.aci(-1610696409), fileInfo.FullName);

                        // When the processor reports a destination location, that location is
                        // checked as a folder and its stored ids are processed before the item
                        // itself is checked.
                        if (_monitor != null)
                        {
                            if (!string.IsNullOrEmpty(contentProcessor.DestinationLocation))
                            {
                                _monitor.CheckImport(contentProcessor.DestinationLocation, 0, statistics, MessageType.FileSystemFolder);
                                _monitor.ProcessStoredIds(statistics, MessageType.FileSystemFolder);
                            }
                            _monitor.CheckImport(targetImportName, 0, statistics, messageType);
                        }
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                // Every exception counts as a failure and is saved with the result. Only
                // ThreadJoinTimeoutIsOverException, or an exception whose inner exception is a
                // FailMigrationException, is rethrown to abort the user's export; any other error
                // lets the next item proceed.
                if (isFolder)
                {
                    statistics.DocumentFolderExportFailure++;
                }
                else
                {
                    statistics.DocumentExportFailure++;
                }

                ItemExporterBase.SaveItemError(result, targetImportName,  messageType, e);

                if (e is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }
                if (e?.InnerException is FailMigrationException)
                {
                    throw;
                }


                return;
            }
        }

        /// <summary>
        /// Builds the AD principal cache from the configured lookup groups and UPN discovery
        /// setting inside MutexLocker.LockAndExecute, with a lock name that includes the
        /// application name, then logs how many entries it holds.
        /// </summary>
        private void LoadUsersPermissions(IUserStatistics statistics)
        {
            _logger.Debug(Messages.aci(-1610696417));

            MutexLocker.LockAndExecute(() =>
            {
                _adCache = ADHelper.InitCache(_configuration.AccessControlEntriesGroupsToLookup, _configuration.UPNDiscovery);

            }, Messages.aci(-1610696461) + _configuration.ApplicationName);

            _logger.Debug(Messages.aci(-1610696490), _adCache.Count);
        }
        /// <summary>
        /// Adds a message for a property that is null or empty; the error list is only appended to.
        /// </summary>
        private static void AddErrorEntry(string path, ref string validationMessage, ref List<string> errors)
        {
            errors.Add(validationMessage + Messages.aci(-1610696575) + path + Messages.aci(-1610696560));
        }

        /// <summary>
        /// Used when reading a property threw: the exception is also logged as a warning before the
        /// message is added.
        /// </summary>
        private static void AddErrorEntry(string path, Exception ex, ref string validationMessage, ref List<string> errors)
        {
            var errorMessage = $"{Messages.aci(-1610696640)}{validationMessage}{Messages.aci(-1610696661)}{path}{Messages.aci(-1610696642)}";
            _logger.Warn(ex, errorMessage);
            errors.Add($"{errorMessage}");
        }
    }
}
