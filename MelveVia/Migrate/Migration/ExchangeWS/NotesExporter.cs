/*
 * Exports flat notes from Exchange folders into InternalNote records and writes a result record
 * for each item. ExportFolderNotes gets the note folders from the folder migrator and passes them
 * to ProcessFolderItems, with a filter on message class and ProcessFlatNote as the per-item
 * callback. ProcessFlatNote skips an item if history shows it was migrated, if it was already seen
 * in this run, or if an InternalNote with its id exists. Otherwise it fetches the full note,
 * converts it, sets its parent folder and saves it.
 */
namespace MelveVia.Migrate.Migration.ExchangeWS {
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;
    using System;
    using System.Collections.Generic;
    using NLog;
    using MelveVia.Migrate.Common.DI;

#nullable enable
    #region --- NotesExporter ---

    internal sealed class NotesExporter : ExchangeItemExporter {

        #region --- members ---

        private readonly ExchangeCategoryManager _categoryManager;
        /// <summary>
        /// Ids already handled by this exporter instance. Add returns false for a repeated id, so a
        /// second occurrence returns without writing any result record.
        /// </summary>
        private readonly HybridSet<String> _alreadyMigrated = new HybridSet<String>(false);

        #endregion

        #region --- constructors ---

        public NotesExporter(Configuration cfg, ExchangeService service,
            UserConfiguration user, ExchangeFolderMigrator folderProvider, ExchangeCategoryManager categoryManager)
            : base(cfg, user.ImportName) {

            exchangeService = service;
            _user = user;
            _userId = user.ImportName;
            ItemFolder = folderProvider;
            _categoryManager = categoryManager;
        }

        #endregion

        #region ------------- tasks -------------

        #region --- logger ---

        private static Logger s_log = LogManager.GetLogger("MigrateExchangeFlatNotes");

        #endregion

        #region --- ExportFolderNotes ---

        /// <summary>
        /// Exceptions from listing or processing folders are logged and rethrown. Exceptions raised
        /// inside ProcessFlatNote's try block are caught there instead.
        /// </summary>
        public void ExportFolderNotes(IUserStatistics stats) {
            try {
                s_log.Debug("UploadExchangeFlatNoteMessage");

                List<ExchangeFolder> folders = ItemFolder.GetNoteFolders();
                s_log.Debug("AllFolders.Count: {0}", folders.Count);
                // Only items whose PR_MESSAGE_CLASS equals Constants.ClassFlatNotes are selected,
                // and only basic property paths are requested. The full note is loaded later with
                // GetNote.
                ProcessFolderItems(stats, folders, ItemPropertyPathCatalog.GetItemBasicPaths(),
                    new Independentsoft.Exchange.IsEqualTo(
                        Independentsoft.Exchange.MapiPropertyTag.PR_MESSAGE_CLASS,
                        Constants.ClassFlatNotes), new FolderItemCallback(ProcessFlatNote));
            } catch (Exception ex) {
                s_log.Warn(ex, "Problem UploadExchangeFlatNoteMessage: {0}", ex.Message);
                throw;
            }
        }

        #endregion

        #region --- ProcessFlatNote ---

        private void ProcessFlatNote(Independentsoft.Exchange.Item item, IUserStatistics stats, ExchangeFolder folder) {
            // The id is formatted together with the user id, and the result feeds every later
            // check for this item.
            String itemId = NoteConverter.FormatItemId(item.ItemId, _userId);
            ProcessFlatNote(item,stats, itemId, folder);
        }
        private void ProcessFlatNote(Independentsoft.Exchange.Item item, IUserStatistics stats, String? itemId, ExchangeFolder folder) {

            s_log.Debug("... itemId: {0}", itemId);
            if (itemId == null) {
                s_log.Warn("Missing itemId");
                return;
            }

            // The history check runs before the duplicate set. An item found in history therefore
            // gets an already-migrated result each time it is met.
            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemId)) {
                s_log.Debug("...  {0} already migrated", itemId);
                ItemResult.SaveAlreadyMigratedResult(_configuration, stats, itemId, _userId, MessageType.InternalNote,
                    true, true, "Flat Note has already been migrated.");
                return;
            }

            var resultItem = new ItemResultExport(_configuration, _userId) {
                Id = itemId,
                UserId = _userId,
                DetailedType = MessageType.InternalNote.ToString()
            };


            // resultItem is built before this check but is never saved for a duplicate.
            if (!_alreadyMigrated.Add(itemId)) {
                return;
            }

            bool result = true;
            try {
                // When the note already exists, Code is set to RESULT_SUCCESS_EXISTS and result
                // stays true. The item is therefore saved and counted as a success.
                if (!CheckIfMigrated(itemId, _userId)) {
                    s_log.Debug("===========> About to call LoadMime: {0}", itemId);

                    Independentsoft.Exchange.Note note;

                    note = exchangeService.GetNote(item.ItemId, 0);


                    InternalNote cm = NoteConverter.ConvertNoteToInternalNote(_configuration, note, _userId, _categoryManager);
                    s_log.Debug("...after flatnote load: {0}", itemId);

                    // Notes in the root folder get an empty parent folder, and any other folder
                    // contributes only its own name.
                    string folderStr = folder.FolderType.Equals(BasicFolderType.Root)
                            ? String.Empty : folder.Name;

                    cm.ParentFolder = folderStr;
                    resultItem.Details = String.Format("Subject: {0}", cm.Subject);

                    // If Save returns false, neither the result record nor any counter is updated,
                    // but BatchSize is still incremented.
                    result = cm.Save();
                    BatchSize++;

                } else {
                    resultItem.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                    resultItem.Reason = "Flat Note has already been migrated.";
                }

                if (result) {
                    resultItem.Save(true);
                    stats.NoteExportSuccess++;
                }

            } catch (Exception ex) {
                // A failed item is counted and recorded with the exception message, and processing
                // continues with the next item.
                stats.NoteExportFailure++;
                resultItem.Code = ItemResult.RESULT_FAILURE;
                resultItem.Reason = ex.Message;
                resultItem.Save(true);
                s_log.Warn(ex, "Problem while uploading the InternalNote: {0}", itemId);
            }
        }

        /// <summary>
        /// Builds an InternalNote with only its Id set and asks whether it already exists for the
        /// given user.
        /// </summary>
        private Boolean CheckIfMigrated(string itemId, String userId) {
            InternalNote cm = new InternalNote(_configuration, userId) {
                Id = itemId
            };
            return cm.Exists();
        }

        #endregion

        #endregion
    }

    #endregion
}
