/*
 * Static helpers for the file side of a migration: deciding whether a document must be migrated
 * again, listing and deleting files in a folder, and renaming a file with its last-write stamp.
 * Listing runs inside the default RetryHelper. Some IOExceptions are rethrown unchanged, and every
 * other failure leaves as NonRetryableException. The rename moves the file through a shared retry
 * executer and turns any failure into a null result. The re-migration checks read limits and flags
 * from Configuration and log a warning for each document they force.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core
{
    public class FileUtils
    {
        private static readonly Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Core.FileUtils");
        /// <summary>
        /// Shared by every call to RenameWithLastWriteDateAndMoveToSubdir; its settings are fixed
        /// when the class is first used.
        /// </summary>
        private static readonly IRetryExecuter retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 300, 10 * 1000));

        public static bool IsUncPath(string path)
        {
            // True only when the first two characters are backslashes; a null path gives false.
            return path != null && path.StartsWith("\\\\");
        }

        /// <summary>
        /// Checks if object size exceeds the force re-migrate limit
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="id"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool ForceRemigrationOverSize(Configuration configuration, string id, long size)
        {
            // A limit of zero or less turns the check off, and a size of 0 never forces. With a
            // limit of 1000, sizes 1000 and 1500 force re-migration while 999 does not.
            if (configuration.DocumentsForceRemigrationOver > 0 &&
                size != 0 &&
                size >= configuration.DocumentsForceRemigrationOver)
            {
                logger.Warn("Force re-migrating {0}, size is {1}.", id, size);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if object size exceeds the force re-migrate limit, or delta drive migration is enabled.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="id"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool ForceRemigration(Configuration configuration, string id, string lastMigratedHash, string thisHash, long size)
        {
            // The size rule is tried first, so an oversized document is forced, and logged only by
            // the size check, even when its hash is unchanged.
            if (ForceRemigrationOverSize(configuration, id, size))
            {
                return true;
            }
            // A hash change counts only with delta migration on. The string comparison is ordinal,
            // so hashes differing only in letter case force re-migration, and two null hashes
            // count as unchanged.
            if (configuration.DocumentsEnableDeltaDriveMigration && lastMigratedHash != thisHash)
            {
                logger.Warn("Force re-migrating {0}, last migrated hash is {1}, current hash is {2}.", id, lastMigratedHash, thisHash);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes all the files from a folder with given pattern
        /// </summary>
        /// <param name="staticFolder"></param>
        /// <param name="pattern"></param>
        public static void DeleteFilesWithPattern(string staticFolder, string pattern)
        {
            // The pattern is matched against top-level names only; the File.Exists check skips an
            // entry that vanished between listing and deleting.
            foreach (string file in Directory.GetFiles(staticFolder, pattern))
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Gets a lits of files in the folder with a supported filter
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public static List<string> GetFilePaths(string folderPath, List<string> filters)
        {
            return RetryHelper.GetDefault().Execute(() =>
            {
                try
                {
                    // No filters, an empty list, or any "*.*" entry means every top-level file, so
                    // "*.*" overrides the other filters.
                    if (filters == null || filters.Count == 0 || filters.Contains("*.*"))
                    {
                        return new List<string>(Directory.GetFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly));
                    }

                    List<string> filePaths = new List<string>();
                    // Each filter is searched separately and its results appended in filter order,
                    // so a file matching both "*.doc" and "*.do?" appears twice.
                    foreach (string filter in filters)
                    {
                        filePaths.AddRange(Directory.GetFiles(folderPath, filter, SearchOption.TopDirectoryOnly));
                    }
                    return filePaths;
                }
                catch (IOException exception) when (!(exception is DirectoryNotFoundException) &&
                                                    !(exception is FileNotFoundException) &&
                                                    !(exception is PathTooLongException))
                {
                    // Only IOExceptions other than missing-directory, missing-file and
                    // too-long-path reach here, and they are rethrown as they are; those three
                    // kinds fall through to the last catch and are wrapped instead.
                    logger.Warn("Retrying IO exception encountered while getting files in the directory. Reason: {0}, directory: '{1}'", exception.Message, folderPath);
                    throw;
                }
                catch (ArgumentException exception)
                {
                    // Bad path characters in folderPath surface as ArgumentException; the message
                    // lists the characters Path.GetInvalidFileNameChars reports so the folder name
                    // can be corrected.
                    string message = $"Invalid folder specified when trying to get files. Reason: '{exception.Message}'. " +
                        $"Folder: '{folderPath}'. Rules about valid filenames in Windows: " +
                        $"https://msdn.microsoft.com/en-us/library/aa365247.aspx#naming_conventions. " +
                        $"Invalid file name chars: {string.Join("", Path.GetInvalidFileNameChars())}";
                    logger.Warn(message);
                    throw new NonRetryableException(message);
                }
                catch (Exception exception)
                {
                    // Anything else, including the three IOException kinds excluded above, ends
                    // the call as NonRetryableException with the original as inner exception.
                    throw new NonRetryableException("Error occured while trying to get files in the directory: " + folderPath, exception);
                }
            }, "GetFiles");
        }

        /// <summary>
        /// Renames a passed in file and moves it to a specified sub directory
        /// </summary>
        /// <param name="file"></param>
        /// <param name="replacePattern"></param>
        /// <param name="moveToSubDirectory"></param>
        public static FileInfo RenameWithLastWriteDateAndMoveToSubdir(FileInfo file, string replacePattern, string moveToSubDirectory)
        {
            try
            {
                logger.Trace("FileUtils.RenameWithLastWriteDateAndMoveToSubdir - file.FullName: {0}", file.FullName);
                DateTime lastWrite = file.LastWriteTimeUtc;
                // The stamp is the UTC last-write time as 14 digits, year through second, so
                // stamped names sort in time order.
                String lastWriteString = file.LastWriteTimeUtc.ToString("yyyyMMddHHmmss");
                string filename = Path.GetFileNameWithoutExtension(file.Name);
                string extension = Path.GetExtension(file.Name);

                // When the pattern matches, every match in the base name is replaced by "_" plus
                // the stamp; otherwise the stamp is appended. E.g. "report.txt" with no pattern
                // becomes "report_" + stamp + ".txt", and "report_old.txt" with pattern "_old"
                // gives the same name.
                if (!string.IsNullOrEmpty(replacePattern) && Regex.IsMatch(filename, replacePattern))
                {
                    filename = Regex.Replace(filename, replacePattern, "_" + lastWriteString);
                }
                else
                {
                    filename = filename + "_" + lastWriteString;
                }

                string newFilename = filename + extension;

                // The subdirectory is relative to the file's own folder; FileInfo.MoveTo does not
                // create it, so it must already exist.
                string newFilepath = string.IsNullOrEmpty(moveToSubDirectory) ?
                    Path.Combine(file.DirectoryName, newFilename) :
                    Path.Combine(file.DirectoryName, moveToSubDirectory, newFilename);

                retryExecuter.Execute(() => file.MoveTo(newFilepath), $"Failed to move file from: '{file.FullName}' to '{newFilepath}'");

                // A fresh FileInfo describes the file at its new path.
                return new FileInfo(newFilepath);
            }
            catch (Exception exception)
            {
                // Every failure, including a move that still fails after retries, is logged and
                // swallowed, so callers get null and must check for it.
                logger.Error(exception, "Failed to rename source file to timestamp it as unique, existing file will be overwritten");
            }

            return null;
        }
    }
}
