/*
 * Creates the folder documents that sit above migrated files: the configured top-level folder and
 * the chain of folders in a destination path. Each is exported through FileExporterBase, given an
 * item result, counted in statistics and checked with the import monitor. Folder ids are built
 * from bracketed names, the user's import name and path segments, then adjusted for the import
 * platform. ProcessDestinationFolderPath takes a top-level folder id and name so its chain can
 * nest beneath that folder. GetDirectoryPaths lists a local folder tree recursively under the
 * default RetryHelper, classifying failures as FileUtils.GetFilePaths does.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelveVia.Migrate.Migration.Core
{
    public class FolderUtils
    {
        private static readonly Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Core.FolderUtils");

        /// <summary>
        /// Handles top level folder
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="monitor"></param>
        /// <param name="statistics"></param>
        /// <param name="user"></param>
        /// <param name="streamType"></param>
        /// <param name="listDetail"></param>
        /// <returns></returns>
        public static InternalDocument ProcessTopLevelFolder(Configuration configuration, IImportMonitor monitor, IUserStatistics statistics, UserConfiguration user, DocumentLocationType streamType, SharePointDocumentLibrary listDetail = null)
        {
            // No top-level folder is created when none is configured, or for a Microsoft Team
            // account; callers then get null.
            if (string.IsNullOrEmpty(configuration.SharePointTopLevelFolder) || user.ObjectType == UserType.MicrosoftTeam)
            {
                return null;
            }

            // The id is derived from configuration and user rather than generated fresh, so
            // repeated runs for one user produce the same id.
            string id = GenerateTopLevelFolderId(configuration, user);
            string topLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);

            ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(configuration, id, user.ImportName, MessageType.DocumentFolder);
            itemResult.Details = string.Format("Top level folder: '{0}'", topLevelFolder);

            // The exporter's document is saved before the item result, and only then counted and
            // reported to the monitor.
            FileExporterBase exporter = new FileExporterBase(configuration, user, id, true);
            InternalDocument document = exporter.CreateTopLevelDocument(streamType, listDetail);
            exporter.Save();
            itemResult.Save();

            // Statistics are skipped only when deprovisioning from cloud storage into a Google
            // platform or Office 365; see ShouldSkipTopLevelFolderStatistics.
            if (ShouldSkipTopLevelFolderStatistics(configuration))
            {
                logger.Trace("Skipping top level folder statistics because this is a migration from GCP standard or nearline storage");
            }
            else
            {
                // Don't double count on Source Migrations, where top level folders are not in the migrated item count
                statistics.DocumentFolderExportSuccess++;
            }

            logger.Debug("Created top level folder: '{0}'", topLevelFolder);

            // The monitor may be null here, unlike in ProcessDestinationFolderPath, which requires
            // it.
            monitor?.CheckImport(id, 0, statistics, MessageType.DocumentFolder);

            return document;
        }

        /// <summary>
        /// Handles destination folder path and creates folder(s)
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="monitor"></param>
        /// <param name="statistics"></param>
        /// <param name="user"></param>
        /// <param name="streamType"></param>
        /// <param name="destinationFolderPath"></param>
        /// <param name="topLevelFolderId"></param>
        /// <param name="replacedTopLevelFolder"></param>
        /// <param name="listDetail"></param>
        /// <returns></returns>
        public static InternalDocument ProcessDestinationFolderPath(Configuration configuration, IImportMonitor monitor, IUserStatistics statistics, UserConfiguration user, DocumentLocationType streamType, string destinationFolderPath, string topLevelFolderId = "", string replacedTopLevelFolder = "", SharePointDocumentLibrary listDetail = null, bool skipExport = false)
        {
            // The monitor is required here even though skipExport true leaves it unused.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(streamType, nameof(streamType));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));

            // A path of only slashes, such as "//", passes this check but splits into no parts, so
            // the loop never runs and null is returned as well.
            if (string.IsNullOrEmpty(destinationFolderPath))
            {
                // Caller didn't specify a destination folder path so there's nothing to do here.
                return null;
            }

            // When a Team is both source and target type, the top-level id is dropped so the chain
            // starts at the root "/".
            if (user.ObjectType == UserType.MicrosoftTeam
                && user.ExportObjectType == UserType.MicrosoftTeam)
            {
                topLevelFolderId = null;
            }

            string[] destinationFolderPathParts = destinationFolderPath.Split("/", StringSplitOptions.RemoveEmptyEntries);
            string path = string.Empty;
            // Without a top-level id the chain hangs off "/"; with one, sourceFolder starts at the
            // replaced top-level name plus "/", and the first parent is that id.
            string sourceFolder = string.IsNullOrEmpty(topLevelFolderId) ? "/" : replacedTopLevelFolder + "/";
            string parentFolderId = string.IsNullOrEmpty(topLevelFolderId) ? "/" : topLevelFolderId;
            InternalDocument domumentFolder = null;

            // Each part becomes a folder whose parent is the folder made in the previous pass. For
            // "A/B" with no top-level id, pass one uses path "A/", id "A", source "/" and parent
            // "/"; pass two uses path "A/B/", id "A/B", source "/A/" and the Id of folder A as
            // parent.
            foreach (string destinationFolderPathPart in destinationFolderPathParts)
            {
                path = path + destinationFolderPathPart + "/";
                string id = GenerateDestinationFolderPathId(path);

                FileExporterBase exporter = new FileExporterBase(configuration, user, id, true);
                domumentFolder = exporter.CreateDestinationFolder(streamType, destinationFolderPathPart, sourceFolder, parentFolderId, id, listDetail);

                // With skipExport the folder documents are still built and chained, but nothing is
                // saved, counted or reported.
                if (!skipExport)
                {
                    exporter.Save();
                    ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(configuration, id, user.ImportName, MessageType.DocumentFolder);
                    // Trim removes the trailing slash: path "A/B/" gives "Destination folder path:
                    // A/B".
                    itemResult.Details = ("Destination folder path: " + path).Trim('/');
                    itemResult.Save();

                    if (ShouldSkipTopLevelFolderStatistics(configuration))
                    {
                        logger.Trace("Skipping destination folder path statistics because this is a migration from GCP standard or nearline storage");
                    }
                    else
                    {
                        // Don't double count on Source Migrations, where top level folders are not in the migrated item count
                        statistics.DocumentFolderExportSuccess++;
                    }

                    monitor.CheckImport(id, 0, statistics, MessageType.DocumentFolder);
                }

                // The next part's parent is taken from the created document's Id.
                parentFolderId = domumentFolder.Id;
                sourceFolder = sourceFolder + destinationFolderPathPart + "/";

                logger.Debug("Created folder within Drive paths: {0}", domumentFolder);
            }


            // Returns the deepest folder of the chain.
            return domumentFolder;
        }

        /// <summary>
        /// Generates destination folder path id, which is simply folder path part concatenated
        /// </summary>
        /// <param name="destinationFolderPath"></param>
        /// <returns></returns>
        public static string GenerateDestinationFolderPathId(string destinationFolderPath)
        {
            // Empty segments are dropped, so "/A//B/" gives "A/B", and null gives "".
            string[] folderNames = destinationFolderPath?.Split("/", StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            return string.Join("/", folderNames);
        }

        private static bool ShouldSkipTopLevelFolderStatistics(Configuration c)
        {
            // All three conditions must hold: deprovisioning mode, a cloud-storage export
            // platform, and an import into a Google platform or Office 365.
            return c.IsDeprovisioningMode
                && PlatformHelper.IsCloudStorageExport(c.MigrationPlatform)
                && (PlatformHelper.IsGoogleImport(c.MigrationPlatformImport) || c.MigrationPlatformImport == MigrationPlatformImport.Office365);
        }

        /// <summary>
        /// Gets the list of directories
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public static List<string> GetDirectoryPaths(string folderPath)
        {
            return RetryHelper.GetDefault().Execute(() =>
            {
                try
                {
                    // The result lists folderPath first, then each subdirectory's whole subtree
                    // depth-first in the order GetDirectories returns them: a root with X (holding
                    // Y) and Z gives root, X, X/Y, Z.
                    List<string> dirs = new List<string>
                    {
                        folderPath
                    };

                    logger.Debug("Getting directories from the path: {0}", folderPath);
                    string[] directories;

                    try
                    {
                        directories = Directory.GetDirectories(folderPath, "*.*", SearchOption.TopDirectoryOnly);
                    }
                    catch (Exception exception)
                    {
                        // The failure is logged with its path here, then rethrown for the outer
                        // catch blocks to classify.
                        logger.Warn("Skipping IOException getting directories. Path: '{0}'. Reason: {1}", folderPath, exception.Message);
                        throw;
                    }
                    
                    foreach (string dir in directories)
                    {
                        // Each recursive call runs its own retry, so a retried error deep in the
                        // tree is retried at that level. A NonRetryableException from below is
                        // caught by the last catch of every level above and wrapped again.
                        dirs.AddRange(GetDirectoryPaths(dir));
                    }
                    return dirs;
                }
                catch (IOException exception) when (!(exception is DirectoryNotFoundException) &&
                                                    !(exception is FileNotFoundException) &&
                                                    !(exception is PathTooLongException))
                {
                    // Only IOExceptions other than missing-directory, missing-file and
                    // too-long-path reach here and are rethrown unchanged.
                    logger.Warn("Retrying IO exception encountered while getting directories in the directory. Reason: {0}", exception.Message);
                    throw;
                }
                catch (ArgumentException exception)
                {
                    string message = $"Invalid folder specified when trying to get directories. Reason: '{exception.Message}'. " +
                        $"Folder: '{folderPath}'. Rules about valid filenames in Windows: " +
                        $"https://msdn.microsoft.com/en-us/library/aa365247.aspx#naming_conventions. " +
                        $"Invalid file name chars: {string.Join("", Path.GetInvalidFileNameChars())}";
                    logger.Warn(message);
                    throw new NonRetryableException(message);
                }
                catch (Exception exception)
                {
                    // The excluded IOException kinds and every other failure end here, with the
                    // original as inner exception.
                    throw new NonRetryableException("Error occured while trying to get directories in the directory: ", exception);
                }
            }, "GetFiles");
        }

        /// <summary>
        /// Generates a top level folder id for this account
        /// </summary>
        /// <returns></returns>
        public static string GenerateTopLevelFolderId(Configuration configuration, UserConfiguration user)
        {
            // For a restore whose top-level folder is "/", the id is a single backslash, with no
            // name or user added.
            if (configuration.IsDeprovisioningRestore && string.Equals(configuration.SharePointTopLevelFolder, "/", StringComparison.Ordinal))
            {
                return "\\";
            }

            // E.g. the replaced folder "Migrated" for import name "user1" gives
            // "[TopLevelFolder]/Migrated/user1" before platform adjustments.
            string id = "[TopLevelFolder]";
            string topLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(configuration, user);
            return GenerateFolderId(configuration, user, id, topLevelFolder, id);
        }

        /// <summary>
        /// Generates an orphan folder id
        /// </summary>
        /// <returns></returns>
        public static string GenerateOrphanFolderId(Configuration configuration, UserConfiguration user)
        {
            // Same scheme as the top-level id, with the "[Orphans]" prefix and the replaced orphan
            // folder name.
            string id = "[Orphans]";
            string orphanFolder = MessageLabelHelper.GetReplacedOrphanFolder(configuration, user);

            return GenerateFolderId(configuration, user, id, orphanFolder, id);
        }

        private static string GenerateFolderId(Configuration configuration, UserConfiguration user, string id, string folderName, string idLog)
        {
            logger.Debug("Generating folder id for special folder: {0}", idLog);

            // Appending the import name keeps ids distinct per user; without one the id holds only
            // the prefix and folder name.
            if (user != null && !string.IsNullOrEmpty(user.ImportName))
            {
                folderName = folderName + "/" + user.ImportName;
            }
            else
            {
                logger.Warn("ImportName is null when attempting to generate folder id for special folder: {0}", idLog);
            }

            // If the folder name is also empty, the id stays the bare prefix, e.g. "[Orphans]".
            if (!string.IsNullOrEmpty(folderName))
            {
                id = id + "/" + folderName;
            }
            logger.Debug("Folder id for special folder, {0}, is {1}", idLog, id);

            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive)
            {
                // Cosmos DB id fields do not allow the apostrophe.
                id = id.Replace('\'', '_');
            }

            // For Office 365 every slash becomes an underscore, so "[Orphans]/Orphans/user1"
            // becomes "[Orphans]_Orphans_user1". The two replacements depend on different import
            // platforms, so at most one applies.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                id = id.Replace('/', '_');
            }
            return id;
        }
    }
}
