/*
 * Gathers one migration attempt's log files into a single zip in the application folder, named
 * from the sanitised configuration name, sanitised user id and start time. The constructor moves
 * matching log files already in that folder into the zip. Each later AddLogFile call adds one file
 * and deletes its source once stored. The archive is opened on the first add, in Update mode when
 * the zip already exists and in Create mode otherwise. It stays open, guarded by _gate, until
 * Dispose writes it out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using LogManager = NLog.LogManager;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    ///     Collects SharePoint Migration API log files per migration attempt into a single zip file.
    /// </summary>
    public class MigrationApiLogFileArchiver : IDisposable
    {
        private static readonly NLog.Logger Log = LogManager.GetLogger(nameof(MigrationApiLogFileArchiver));
        private readonly string _configurationName;
        private readonly object _gate = new();
        private readonly string _lastMigrationStartTime;
        /// <summary>
        /// Tracks names added in Create mode, where ZipArchive cannot list or look up its own
        /// entries, so duplicates are caught here instead.
        /// </summary>
        private readonly HashSet<string> _entryNames = new(StringComparer.Ordinal);
        private readonly string _applicationFolder;
        private readonly string _safeUserId;

        private bool _disposed;
        private FileStream _stream;
        private ZipArchive _zipArchive;
        /// <summary>
        /// Set by the first OpenArchiveForWriters call of this instance and used by AddFileToZip to
        /// choose how duplicates are handled.
        /// </summary>
        private ZipArchiveMode _zipArchiveMode;

        public MigrationApiLogFileArchiver(string applicationFolder, string configurationName, string userId,
            string lastMigrationStartTime)
        {
            ThrowIf.Argument.IsEmpty(applicationFolder, nameof(applicationFolder));
            ThrowIf.Argument.IsEmpty(configurationName, nameof(configurationName));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsEmpty(lastMigrationStartTime, nameof(lastMigrationStartTime));

            _applicationFolder = applicationFolder;
            _configurationName = configurationName;
            _lastMigrationStartTime = lastMigrationStartTime;
            _safeUserId = StringUtil.SanitiseUserId(userId);

            var safeConfiguration = SafeFileUtils.EnsureSafeFileName(configurationName);

            // Configuration Cfg, sanitised user u1 and start time T1 give Cfg_Attempt_u1T1.zip,
            // and files named Cfg_Attempt_u1T1_, then anything, then a configured extension are
            // moved in below.
            var fileName = $"{safeConfiguration}_Attempt_{_safeUserId}{lastMigrationStartTime}.zip";

            ZipFilePath = Path.Combine(applicationFolder, fileName);

            // Runs last, once ZipFilePath and every field the search pattern uses have been set.
            MoveAllLogFilesAlreadyPresentIntoTheZipFile();
        }

        public string ZipFilePath { get; }

        public void Dispose()
        {
            lock (_gate)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;

                try
                {
                    // Disposing the archive writes its central directory and, because leaveOpen is
                    // false, closes the stream too; each dispose is caught separately so one
                    // failure does not skip the other.
                    _zipArchive?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed to dispose zip archive for {ZipFilePath}", ZipFilePath);
                }

                try
                {
                    _stream?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, "Failed to dispose archive stream for {ZipFilePath}", ZipFilePath);
                }
            }
        }

        /// <summary>
        /// Adds a log file to the zip archive and removes the source file.
        /// </summary>
        public void AddLogFile(string tempFilePath, string entryName)
        {
            ThrowIf.Argument.IsEmpty(tempFilePath, nameof(tempFilePath));
            ThrowIf.Argument.IsEmpty(entryName, nameof(entryName));

            lock (_gate)
            {
                // The _disposed check sits inside the lock so Dispose cannot finish between the
                // check and the write.
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(MigrationApiLogFileArchiver));
                }

                AddFileToZip(entryName, tempFilePath);
            
                // Reached only when AddFileToZip returns, so a file that fails to open or copy
                // stays on disk; a duplicate skipped in Create mode is still deleted.
                SafeFileUtils.RemoveFileSafe(tempFilePath);
            
                Log.Trace("Added log file {EntryName} to {ZipFilePath}", entryName, ZipFilePath);
            }
        }

        /// <summary>
        /// Adds a single file to the zip archive.
        /// An existing archive has a matching entry replaced; a new archive skips duplicate entry names.
        /// </summary>
        private void AddFileToZip(string entryName, string filePath)
        {
            OpenArchiveForWriters();

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing. It is opened before the archive is changed, so a file that can't be
            // read leaves no entry behind and its name free for a retry.
            using var sourceStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            if (_zipArchiveMode == ZipArchiveMode.Update)
            {
                // In Update mode an entry with the same name is deleted first, so the newest file
                // replaces it.
                _zipArchive.GetEntry(entryName)?.Delete();
            }
            else if (!_entryNames.Add(entryName))
            {
                Log.Warn("Zip entry {EntryName} already exists in {ZipFilePath}; skipping duplicate.", entryName,
                    ZipFilePath);
                return;
            }

            // The entry is finished when entryStream is disposed at the end of the method; the
            // archive itself stays open for further adds.
            using var entryStream = _zipArchive
                .CreateEntry(entryName, CompressionLevel.Optimal)
                .Open();

            sourceStream.CopyTo(entryStream);
        }

        private void OpenArchiveForWriters()
        {
            // The archive is opened once and kept until Dispose.
            if (_zipArchive != null)
            {
                return;
            }

            FileStream stream;

            if (File.Exists(ZipFilePath))
            {
                // Update mode keeps the entries already written to this zip file.
                _zipArchiveMode = ZipArchiveMode.Update;

                // FileShare.Read lets other readers open the zip while it is held for writing.
                stream = File.Open(
                    ZipFilePath,
                    FileMode.Open,
                    FileAccess.ReadWrite,
                    FileShare.Read);
            }
            else
            {
                _zipArchiveMode = ZipArchiveMode.Create;

                stream = File.Open(
                    ZipFilePath,
                    FileMode.Create,
                    FileAccess.ReadWrite,
                    FileShare.Read);
            }

            try
            {
                _zipArchive = new ZipArchive(stream, _zipArchiveMode, leaveOpen: false);
                _stream = stream;
            }
            catch
            {
                // If ZipArchive rejects the stream, as it can with an unreadable existing zip, the
                // stream is released and _zipArchive stays null, so the next add tries again.
                stream.Dispose();
                throw;
            }
        }

        private void MoveAllLogFilesAlreadyPresentIntoTheZipFile()
        {
            try
            {
                DirectoryInfo directoryInfo = new(_applicationFolder);

                if (!directoryInfo.Exists)
                {
                    return;
                }

                foreach (var extension in Configuration.SharePointMigrationApiLogFileExtensions)
                {
                    var safeConfigurationName = SafeFileUtils.EnsureSafeFileName(_configurationName);

                    var files = directoryInfo.GetFiles(
                        $"{safeConfigurationName}_Attempt_{_safeUserId}{_lastMigrationStartTime}_*{extension}");

                    foreach (var file in files)
                    {
                        try
                        {
                            // Each file is added and removed inside its own try, so an unreadable
                            // file is logged and left in place while the others are still
                            // archived.
                            lock (_gate)
                            {
                                AddFileToZip(file.Name, file.FullName);
                            }

                            SafeFileUtils.RemoveFileSafe(file.FullName);
                        
                            Log.Trace("Added initial log file {FileName}", file.Name);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn(ex, "Failed to archive existing log file {FileName}", file.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to list the folder is logged instead of thrown, so construction still
                // succeeds.
                Log.Warn(ex, "Failed to find existing log files for configuration");
            }
        }
    }
}
