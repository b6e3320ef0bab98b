/*
 * Scans one or more PST files for a user and builds a scan record for each message that qualifies.
 * The dictionary overload of Find walks the file paths. The path overload opens one file and
 * enumerates its root folders. The private recursive Find then walks each folder tree, reading
 * items ten positions at a time and building each record with BuildScanItem. Every stage is a lazy
 * iterator, so files are read only while results are being added to the backing dictionary. Open,
 * folder-listing and batch failures are logged and tracked against the user, and the scan then
 * moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.Pst;
using MelveVia.Migrate.Migration.Pst.EnvironmentScan.Email;
using Independentsoft.Pst;
using NLog;

namespace MelveVia.Migrate.Migration.Pst.EnvironmentScan.Email
{
    public class PstMailDiscoveryService: IPstMailDiscoveryService
    {
        /// <summary>
        /// Create a new <see cref="IEmailDiscoveryService"/> that operates on the local filesystem.
        /// </summary>
        /// <param name="configuration">An instance of <see cref="Configuration"/> to be referenced during mail discovery.</param>
        /// <param name="user">An instance of <see cref="ItemToScan "/> that contains user metadata about the user being scanned.</param>
        /// <param name="errorTracker">An instance of <see cref="IUserErrorTracker"/> to collect errors for users.</param>
        public PstMailDiscoveryService(ItemToScan user, string[] filePaths, Configuration configuration, IUserErrorTracker errorTracker)
        {
            // Every argument is required, but an empty filePaths array is allowed and gives an
            // empty result dictionary.
            this._user = user ?? throw new ArgumentNullException(nameof(user));
            this._filePaths = filePaths ?? throw new ArgumentNullException(nameof(filePaths));
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this._errorTracker = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        private readonly ItemToScan _user;
        /// <summary>
        /// PST paths are scanned in array order, and the items from all of them share one key
        /// sequence in the result.
        /// </summary>
        private readonly string[] _filePaths;
        private readonly Configuration _configuration;
        private readonly IUserErrorTracker _errorTracker;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public IGenericSqliteBackedDictionary<EmailScanItem> Find()
        {
            // This overload cannot be cancelled.
            return Find(CancellationToken.None);
        }

        public IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            // The result store is built from the configuration and named by the user's item key
            // string.
            IGenericSqliteBackedDictionary<EmailScanItem> scanResults = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString());
            // Keys run 0, 1, 2 and so on across all files rather than restarting per file, so two
            // files with three items each give keys 0 through 5 without collisions.
            int uniqueId = 0;
            foreach (var filePath in _filePaths)
            {
                // The file is opened only when this loop starts pulling items. A cancellation
                // thrown while pulling leaves this method without returning the partly filled
                // dictionary.
                var items = Find(filePath, cancellationToken);

                foreach (var item in items)
                {
                    scanResults.Add(uniqueId.ToString(), item);
                    uniqueId++;
                }

            }

            return scanResults;
        }


        public IEnumerable<EmailScanItem> Find(string filePath, CancellationToken cancellationToken)
        {
            // Because this is an iterator, the check runs on the first MoveNext, not when the
            // method is called.
            cancellationToken.ThrowIfCancellationRequested();

            PstFile pstFile;
            try
            {
                // The encoding lookup is inside the try too, so an unknown PstEncoding name is
                // reported like an unreadable file, and this path yields nothing.
                pstFile = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding));
            }
            catch (Exception ex)
            {
                string errorMsg = "Error opening PST file: " + filePath;
                Logger.Error(ex, errorMsg);
                _errorTracker.TrackError(_user, errorMsg, true);
                yield break;
            }

            // The file is disposed when enumeration finishes, and also when the consuming foreach
            // disposes the enumerator early, for example on cancellation.
            using (pstFile)
            {
                Logger.Trace("Reading mailbox root folders");

                // Folders are loaded into a local first because C# forbids yield return inside a
                // try block that has a catch clause. Item batches and subfolders use the same
                // pattern.
                IList<Folder> folders;
                try
                {
                    folders = pstFile.MailboxRoot.GetFolders(false);
                }
                catch (Exception ex)
                {
                    string errorMsg = "Error getting folders from PST file: " + filePath;
                    Logger.Error(ex, errorMsg);
                    _errorTracker.TrackError(_user, errorMsg, true);
                    yield break;
                }

                foreach (var folder in folders)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Top-level folders start with an empty parent path and the Root parent type,
                    // and their own type comes from the configuration and the folder.
                    foreach (var item in Find(folder, PstMigrationHelper.GetTopLevelFolderType(_configuration, folder.AsWrapper()), string.Empty, PstFolderType.Root, cancellationToken))
                    {
                        yield return item;
                    }
                }
            }
        }

        private IEnumerable<EmailScanItem> Find(Folder folder, PstFolderType folderType, string parentFolderPath, PstFolderType parentFolderType, CancellationToken cancellationToken)
        {
            // Only folders with neither items nor subfolders are skipped here. A folder with just
            // one of the two is still processed.
            if ((folder.ItemCount == 0) && !folder.HasSubFolders)
            {
                Logger.Trace("Item count is 0 and no subfolders in {0}, skipping..", folder.DisplayName);
                yield break;
            }

            if (!PstMigrationHelper.IsFolderWrapperValid(_configuration, folder.AsWrapper()))
            {
                yield break;
            }

            string currentFolderPath = PstMigrationHelper.ComposeFolderName(_configuration, folder.AsWrapper(), parentFolderPath, parentFolderType);

            // Rejecting a folder here also drops its whole subtree, because the subfolder walk
            // below is never reached.
            if (!PstMigrationHelper.AllowFolderMigration(_configuration, currentFolderPath, folderType, parentFolderType))
            {
                yield break;
            }

            // With ItemCount 25, GetItems is called with 0-10, 10-20 and 20-30, and the loop stops
            // once batchStart reaches 30.
            int batchStart = 0, batchEnd = batchStart + 10;
            while (batchStart < folder.ItemCount)
            {
                IList<Item> items;

                //wrapping in an error handler in case a folder fails to load
                try
                {
                    items = folder.GetItems(batchStart, batchEnd, false);
                }
                catch (Exception ex)
                {
                    string errorMsg2 = $"Error getting {folder.DisplayName} items {batchStart} - {batchEnd}:";
                    Logger.Error(ex, errorMsg2);
                    _errorTracker.TrackError(_user, errorMsg2, true);
                    // The finally block still advances the window when continue leaves the catch,
                    // so a failing batch is skipped rather than retried forever.
                    continue; //try next batch
                }
                finally
                {
                    //increment regardless
                    batchStart += 10;
                    batchEnd += 10;
                }

                // The logged count is the folder's total ItemCount, not the size of this batch.
                Logger.Trace("Adding {1} items from folder {0}", folder.DisplayName, folder.ItemCount);
                foreach (var item in items)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!(item is Message message))
                    {
                        Logger.Trace("Skipping item id {0} of type {1} as it is not a message type.", item.Id, "MelveVia.Migrate.Migration.Core.Proxies.IMessage");

                        continue;
                    }

                    // When PstAllowDrafts is false, every item in a folder whose type is exactly
                    // Draft is skipped, whatever its validity.
                    if (!PstMigrationHelper.ItemIsValid(item, _configuration) ||
                        (!_configuration.PstAllowDrafts && folderType == PstFolderType.Draft))
                    {
                        continue;
                    }

                    if (!MailFilter.CheckMailDateIsInRange(_configuration, item.Id.ToString(), item.Subject, item.ClientSubmitTime))
                    {
                        continue;
                    }

                    var emailScanItem = BuildScanItem(message, folder, folderType);
                    yield return emailScanItem;
                }

                //attempt to free up some memory after each batch
                MemoryUtils.FlushMemory();
            }

            // If subfolders cannot be listed, the items of this folder that were already yielded
            // stay in the results, and only its descendants are lost.
            IList<Folder> subFolders;
            try
            {
                subFolders = folder.GetFolders();
            }
            catch (Exception e)
            {
                string errorMsg3 = $"Error getting subfolders for: {folder.DisplayName}";
                Logger.Error(e, errorMsg3);
                _errorTracker.TrackError(_user, errorMsg3, true);
                yield break;
            }
            foreach (var subFolder in subFolders)
            {
                // Each child's type is derived from this folder's type. This folder's composed
                // path and type become the child's parent path and parent type.
                var subFolderType = PstMigrationHelper.GetChildFolderType(folderType);
                foreach (var item in Find(subFolder, subFolderType, currentFolderPath, folderType, cancellationToken))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Each record lists exactly one folder, the one the message was found in, keyed by that
        /// folder's Id. The inbox, deleted and junk flags come only from folderType.
        /// </summary>
        private EmailScanItem BuildScanItem(Message item, Folder itemInFolder, PstFolderType folderType)
        {
            var folder = new EmailScanFolder()
            {
                Key = $"{itemInFolder.Id}",
                Name = itemInFolder.DisplayName,
                IsSubFolderOfInbox = folderType == PstFolderType.InboxMailSub,
                IsReserved = false
            };

            return new EmailScanItem()
            {
                Date = item.ClientSubmitTime,
                HasAttachments = item.HasAttachment,
                IsDeleted = folderType == PstFolderType.DeletedItems || folderType == PstFolderType.DeletedItemsSub,
                IsJunkMail = folderType == PstFolderType.Junk,
                Size = item.Size,
                FoldersOrLabels = new HashSet<EmailScanFolder>(new[] { folder }),
            };
        }

        public string GetMailboxType()
        {
            return string.Empty;
        }

        public bool HasArchiveMailbox()
        {
            return false;
        }

        public long GetAttachmentSize(string itemId)
        {
            return 0L;
        }
    }
}
