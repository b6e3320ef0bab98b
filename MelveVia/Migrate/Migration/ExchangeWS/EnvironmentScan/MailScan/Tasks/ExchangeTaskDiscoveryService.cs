/*
 * Collects the task items from one user's Exchange task folders into a SQLite-backed dictionary.
 * The constructor keeps only the task-class folders it is given. Find goes through those folders
 * one at a time. For each folder it calls FindItem in pages of up to 200 items, turns each
 * returned Task into a TaskScanItem and stores it under a running counter key. If a page query
 * fails, the error is logged and reported to the error tracker, and the rest of that folder is
 * skipped. Cancellation is checked before each folder and each page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Independentsoft.Exchange;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using NLog;
using Importance = Independentsoft.Exchange.Importance;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Tasks
{
    public class ExchangeTaskDiscoveryService : MailItemDiscoveryBase, ITaskDiscoveryService, IMailItemDiscoveryService<TaskScanItem>
    {
        private static readonly Logger Logger = LogManager.GetLogger("Exchange");

        private readonly ItemToScan _user;
        private readonly Configuration _configuration;
        private readonly IAuthenticatedService _service;
        private readonly IList<ExchangeScanFolder> _folders;
        private readonly IUserErrorTracker _errorTracker;

        public ExchangeTaskDiscoveryService(
            ItemToScan user,
            Configuration configuration,
            IAuthenticatedService service,
            IList<ExchangeScanFolder> folders,
            IUserErrorTracker errorTracker)
        {
            _user          = user ?? throw new ArgumentNullException(nameof(user));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _service       = service ?? throw new ArgumentNullException(nameof(service));
            // A null folder list throws here because the null-conditional makes the whole
            // expression null. Folders of any other class are dropped, so Find never queries them.
            _folders       = folders?.Where(v => v.Class == ExchangeFolderClass.Task).ToList() ?? throw new ArgumentNullException(nameof(folders));
            _errorTracker  = errorTracker ?? throw new ArgumentNullException(nameof(errorTracker));
        }

        public IGenericSqliteBackedDictionary<TaskScanItem> Find() => Find(CancellationToken.None);

        public IGenericSqliteBackedDictionary<TaskScanItem> Find(CancellationToken cancellationToken)
        {
            // The dictionary is created before the folder check, so a user with no task folders
            // still gets an empty dictionary back.
            var dict = EnvironmentScanUtils.BuildBackedDictionary<TaskScanItem>(_configuration, _user.ItemKey.ToString(), null, 1000);
            cancellationToken.ThrowIfCancellationRequested();

            if (!_folders.Any())
            {
                Logger.Debug("No folders to scan for user {User}", _user);
                return dict;
            }

            // The counter is shared across all folders, so keys stay unique for the whole scan.
            // For example, three tasks in the first folder get keys "0", "1" and "2", and the next
            // folder starts at "3".
            int counter = 0;

            foreach (var folder in _folders)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The paging loop repeats until first becomes true, which happens after the last
                // page or an empty page.
                bool first        = false;
                // A new view is made for each folder, so paging restarts at offset zero and does
                // not carry on from the previous folder's offset.
                var  indexedView  = new IndexedPageView { MaxEntriesReturned = 200 };

                while (!first)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    FindItemResponse results;
                    try
                    {
                        Logger.Debug("Finding a maximum of {ToFind} items in folder {@Folder}",
                            indexedView.MaxEntriesReturned, folder.Name);

                        var folderId = new FolderId(folder.Id);
                        results = _service.FindItem(folderId,
                            TaskPropertyPath.AllPropertyPaths,
                            _configuration.ToTaskRestriction(),
                            indexedView);

                        Logger.Debug("Found {Results} items in folder {@Folder} at offset {Offset}",
                            results.Items.Count, folder.Name, indexedView.Offset);
                    }
                    catch (Exception e)
                    {
                        var errorMessage = $"Error getting items for folder {folder}, offset {indexedView.Offset}. Skipping this folder...";
                        Logger.Error(e, errorMessage);
                        _errorTracker.TrackError(_user, errorMessage, true);
                        // This break leaves only the paging loop. Items already added from earlier
                        // pages of this folder stay in the dictionary, and the scan moves on to
                        // the next folder.
                        break;
                    }

                    for (int i = 0; i < results.Items.Count; i++)
                    {
                        // Items that are not tasks come back as null and are skipped without using
                        // up a counter value.
                        var taskScanItem = ConvertToTaskScanItem(results.Items[i]);
                        if (taskScanItem != null)
                        {
                            dict.Add(counter.ToString(), taskScanItem);
                            counter++;
                        }
                    }

                    // The loop also stops on an empty page, so it ends even when the response does
                    // not report the last item.
                    first = results.IncludesLastItemInRange || results.Items.Count == 0;
                    // The next offset comes from the server rather than being computed here. For
                    // example, after 200 items read from offset 0, the server would return 200.
                    indexedView.Offset = results.IndexedPagingOffset;
                }
            }

            return dict;
        }

        /// <summary>
        /// Returns null for any item that is not an Independentsoft Exchange Task.
        /// </summary>
        private TaskScanItem? ConvertToTaskScanItem(Item item)
        {
            if (item is not Independentsoft.Exchange.Task task)
                return null;

            // IsImportant is true only for High importance, so both Normal and Low map to false.
            return new TaskScanItem
            {
                Subject      = task.Subject,
                StartDate    = task.StartDate,
                DueDate      = task.DueDate,
                Owner        = task.Owner,
                HasAttachments = task.HasAttachments,
                IsImportant  = task.Importance == Importance.High,
                IsComplete   = task.IsComplete,
                IsRecurring  = task.IsRecurring
            };
        }
    }
}
