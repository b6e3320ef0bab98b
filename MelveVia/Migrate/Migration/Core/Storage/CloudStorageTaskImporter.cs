/*
 * Exports every stored task of one user to cloud storage while keeping its parent and child
 * structure. Each task is first reloaded by Id, and a task that fails to load is recorded as a
 * failure and left out. The loaded tasks are then linked into trees through their ParentId. Those
 * trees are walked depth first, and each task is written as iCal bytes plus a JSON metadata
 * object, with a success or failure result per task. Errors outside the per-task handling are
 * logged and rethrown as CoreImportException.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Models;


namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageTaskImporter : CloudStorageImporter
    {
        private static readonly Logger Logger = LogManager.GetLogger(StringCipher.Decipher("izMgqre98uVG6vYRwNq+EYRU47JUEsgQF+AIaldIdPQ="));

        public CloudStorageTaskImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Tasks, typeof(InternalTask))
        {

        }

        public void ProcessTasks()
        {
            // The status is updated before any database or storage work, so it shows in progress
            // even when loading fails at once.
            _userStatistics.UpdateStatus(StringCipher.Decipher("izMgqre98uVO9O99qGTeZ9mkftq54BYiLq4SIn342aY="), MigrationState.InProgress);
            Logger.Info(StringCipher.Decipher("izMgqre98uVO9O99qGTeZ9mkftq54BYiLq4SIn342aY="));
            ProcessTaskEntries();
        }

        private void ProcessTaskEntries()
        {
            try
            {
                Logger.Debug(StringCipher.Decipher("jg4XAYlbx42k28bxPCyK57wp9WxEejTJ4AXsUL3EvhaNuIsbI3I1BJJaFYzeYyW+gD6bqNXcD8m1DWlbbDrIfEdXsIY7bGrEOK6jRi9HN4KOUDFNwTqDVAzAkpGgbHsZHdegxJYnjWEe5VKqEhabBhs7YHm+cdQSby4BcUFv6QPM5FRlaz+eXK8Y+=="));

                var entries = new List<InternalTask>();
                // Only the Id of each returned row is used; the full task is rebuilt from it by
                // InternalTask.Load.
                TableEntry[] itemEntries = _dbAccess.GetEntries(StringCipher.Decipher("+CVqW7zHf1fSXIK6YsAijQ=="), _userId);
                foreach (TableEntry itemEntry in itemEntries)
                {
                    try
                    {
                        // A fresh InternalTask per row keeps one bad row from spoiling the others.
                        // A Load failure goes to the catch below and that task is never added to
                        // entries.
                        var towatchItem = new InternalTask(_configuration, _userId);
                        towatchItem.Load(itemEntry.Id);
                        entries.Add(towatchItem);
                    }
                    catch (Exception ex)
                    {
                        string errorMsg = string.Format(StringCipher.Decipher("lR7AtZRbC0UGifHPsoWl6gDpfrCOGa87K13v2UcFWodRqMHZYJQRKG+pxp58i+CsF25vxB7E6/w7UY4SN3JPGF9H0KGzzUruh3RuuypbV2njE+sXYjxK2OFX2S6a8sUi"), itemEntry.Id, ex.Message);
                        Logger.Warn(ex, errorMsg);
                        // The failure is recorded at once. The loop then goes on with the next row
                        // instead of aborting the whole import.
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(itemEntry.Id, ItemResult.RESULT_FAILURE, errorMsg) }, MessageType.Task, _userId);
                    }
                }

                Logger.Debug(StringCipher.Decipher("T4n7PKaAbWyY+seS6jsLu7+Oa9XLoYkIvfVZLgBpZCj2+RBkoQZtHc31IN0BtIZUzuG0T60FxQm8pAhY7KoL5vbjg/PI8/E1ROMpiBUPNQ+QiNBGamikEjMcbtaW8onYKTfW4Gm/e0ck/9kem+9nnDcYpvmhdelO"));
                // The tree is rebuilt from its roots: tasks whose ParentId is empty or null, or
                // whose parent is absent or failed to load, become roots.
                var loadedIds = new HashSet<string>(entries.Select(f => f.Id));
                // A task whose parent failed to load is promoted to a root rather than lost. Roots
                // are ordered by Position from high to low, so positions 1, 3, 2 are processed as
                // 3, 2, 1.
                List<InternalTask> roots = entries.Where(f => string.IsNullOrEmpty(f.ParentId) || !loadedIds.Contains(f.ParentId)).OrderByDescending(f => f.Position).ToList();
                foreach (InternalTask root in roots)
                {
                    root.Children = GetHierarchyEntries(entries, root.Id);
                }
                // From here on entries holds only the roots. Every other task is reached through a
                // root's Children list.
                entries = roots;

                // The logged count is the number of database rows, which can be larger than the
                // number of tasks that loaded.
                Logger.Debug( StringCipher.Decipher("V2B0NpjMz+w3it2xNC/gQE0nPefwzWPwscGKZyLb27vAmCpnnbRVesueyqHIFaZd"), itemEntries.Length);
                // The stop flag is checked once, after the tree is built and before any upload.
                // The exception thrown here is caught below and wrapped a second time.
                if (Controller.Stop)
                {
                    throw new CoreImportException(StringCipher.Decipher("1Uo9WlNvT83dHN339x7VCmyFdX0DP8TnUTYk79gqc/Cb0tZCO/3+LOklJnOCzIq98SBFreCo/0A="));
                }

                ProcessEntries(entries);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, string.Format(StringCipher.Decipher("oO1EGz9dHo5nrzxzFdspjBNdZAm6cIGHQyCECpZyrz/gNaT2NOJdOTUUvQKNKLlGuMKfSE9xi8aPJkXvGJzazNCjSvSBr0/bXv/wNRNIF3k="), _userId, ex.Message));
                // The original exception is kept as the inner exception, so callers still see the
                // first cause.
                throw new CoreImportException(string.Format(StringCipher.Decipher("WktB/LDaugfVakTx2Mvn/in0eVFyj66zOfvZG7FyEW4ef2w+wY3v2T4tMdOZwKC18eO//45yjkROPOmiP899yNg2Zs8y4Imp4NKouxf5Oaw="), ex.Message), ex);
            }
        }

        /// <summary>
        /// Scans the whole flat list for each parent, so n tasks cost about n squared comparisons.
        /// string.Equals here is ordinal, and a null ParentId never matches. Children keep the same
        /// descending Position order as the roots.
        /// </summary>
        private List<InternalTask> GetHierarchyEntries(List<InternalTask> entries, string parentId)
        {
            List<InternalTask> children = entries.Where(f => parentId.Equals(f.ParentId)).OrderByDescending(f=>f.Position).ToList();

            foreach (InternalTask child in children)
            {
                child.Children = GetHierarchyEntries(entries, child.Id);
            }

            return children;
        }

        private void ProcessEntries(List<InternalTask> entries)
        {
            // Title is set before each save, so a failure record always carries the current task's
            // title and not the previous one's.
            string title = string.Empty;
            foreach (InternalTask entry in entries)
            {
                try
                {
                    Logger.Debug(StringCipher.Decipher("V2B0NpjMz+w3it2xNC/gQFWdvWxJGgv0pZW9Cfg8262jCoW0gSXh3fFkcsuhnsQD"), entry.Id);
                    title = string.Format(StringCipher.Decipher("pmJ4apu87D4qnB4qsnZDVU1Ebb6QSpLNzUKhswckEoks0IIYFcl26vu4fkJn8OMJ"), entry.Title);
                    // A save failure is rethrown by SaveTaskEntry and recorded as a per-task
                    // failure in the catch below.
                    SaveTaskEntry(entry);
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(entry.Id, ItemResult.RESULT_SUCCESS, StringCipher.Decipher("s3sYoWunl0YGbzoBJfuQQP3WdE5FAdPyoYS/OqodJ7dovR3IAOD5Um/nyvKH3XWA"), title) }, MessageType.Task, new[] { new ImportMessageBase(entry.Id, 0) }, _userId);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, string.Format(StringCipher.Decipher("4xG5ABqJDROlCnnH224bw3wQTvlba07WfkOde1GF5ppj2KSRi6fVxkYJ1/Do2M7d"), ex.Message));
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(entry.Id, ItemResult.RESULT_FAILURE, ex.Message, title) }, MessageType.Task, _userId);
                }

                // Children are processed even when their parent's save failed, so one failed
                // parent does not skip its subtree.
                if (entry.Children != null && entry.Children.Count > 0)
                {
                    ProcessEntries(entry.Children);
                }
            }
        }

        private void SaveTaskEntry(InternalTask entry)
        {
            try
            {
                Logger.Debug( StringCipher.Decipher("V2B0NpjMz+w3it2xNC/gQEz/1NQWqAkogTBxauKw5ar/q6VfgsWg8tMhXAu70JSw"), entry.Id);
                // The target object names are built here; cs.File receives the iCal bytes and
                // cs.Json receives the metadata.
                CloudStorageContentReferences cs = BuildContentReferences(true, entry.Id, StorageObjectType.Tasks, StringCipher.Decipher("Ynu04Fy+6QA5GTZyMYnoA9JApPH8tsP3"));

                var processor = new ICalProcessor();
                byte[] entryBytes = processor.CreateICalTask(entry);
                // When CreateICalTask returns null, nothing is uploaded and no exception is
                // raised, so the caller still records the task as a success.
                if (entryBytes !=  null)
                {
                    // The content is uploaded before the metadata. If the JSON upload fails, the
                    // iCal object is already stored and the task is still reported as failed.
                    _storageService.UploadObject(cs.File, entryBytes, true);

                    using (Stream json = _storageService.GenerateJsonMetaDataStream(entry, Newtonsoft.Json.Formatting.Indented, new ExcludeContentContractResolver()))
                    {
                        _storageService.UploadObject(cs.Json, json);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex, StringCipher.Decipher("OD48QNF4XAwNhiahaPn1/7CzRBlpcR1UBE+dTgBdKD2HkYHriWDL0Hc8MQf5GYyubIH5W2HYP5bxQ4UYHtAqGTyAp40t2wNE7rwOQ2e+fRM=="), entry.Id);
                // A bare throw keeps the stack trace for the failure record in ProcessEntries.
                throw;
            }
        }
    }
}
