using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Domino;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Exports the to-do documents of the user's Notes mail databases as tasks.
    /// </summary>
    internal sealed class NotesMailExporter : NotesItemExporter
    {
        private const string TASKS_VIEW = "($ToDo)";
        private readonly HybridSet<string> _exportedIds = new HybridSet<string>(true);

        public NotesMailExporter(Configuration configuration, NotesSession session, UserConfiguration user,
            IUserStatistics userStatistics, IImportMonitor monitor) : base(configuration, session, user, userStatistics, monitor)
        {
        }

        public void Export(string[] databases)
        {
            // Every database uses the same view name; a database without that view is only logged
            // by ExportView.
            ExportDatabases(databases, ExportMode.Task,
                (database, path) => ExportView(database, TASKS_VIEW, ExportTask, ExportMode.Task, null, null));
        }

        private bool ExportTask(NotesDatabase database, NotesDocument doc, string viewName, ItemReader itemReader)
        {
            string identifier = NotesTaskBuilder.BuildTaskId(doc, _userId);
            if (!ItemExporterBase.ContinueMigration(_configuration, identifier, _exportedIds, MessageType.Task, _userStatistics, _userId))
            {
                return false;
            }

            ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, identifier, _userId, MessageType.Task);
            try
            {
                // Existence is checked by identifier alone, so a rerun records these tasks as
                // existing instead of saving them again.
                if (new InternalTask(_configuration, _userId) { Id = identifier }.Exists())
                {
                    ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                    ire.Reason = "Task already exported.";
                    ire.Save(true);
                    return false;
                }

                InternalTask task = NotesTaskBuilder.CreateTask(_configuration, Session, doc, viewName, _userId);
                // NotesTaskBuilder may return null; the document is then skipped with no result
                // saved and no counter changed.
                if (task == null)
                {
                    return false;
                }

                ire.Details = string.Format("Subject: {0}", task.Title);
                // The task is saved before its result record, so a failing task save lands in the
                // catch and is counted as a failure.
                task.Save();
                ire.Save(true);
                _userStatistics.TaskExportSuccess++;
                ItemCount++;
                return true;
            }
            catch (ImportThreadException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _userStatistics.TaskExportFailure++;
                ItemExporterBase.SaveItemError(ire, identifier, MessageType.Task, ex, null);
                return false;
            }
        }
    }
}
