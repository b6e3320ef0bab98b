/*
 * Drives the mail export through the base class: each database path is opened for mail, every
 * qualifying view is exported by name, and each document goes through ExportMail. ExportMail skips
 * documents that ContinueMigration declines or that fall outside the date range, and records an
 * earlier export as an existing success. Otherwise it exports and saves the message, counting
 * successes and failures in the user statistics. An ImportThreadException is passed up to stop the
 * export; other errors are saved on the item's result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Domino;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Exports the mail of the user's Notes databases, folder by folder: the views that stand for
    /// the special folders and every folder the settings allow. A document filed in several
    /// folders is exported once, under the first.
    /// </summary>
    internal sealed class MailExporter : NotesItemExporter
    {
        /// <summary>
        /// Shared by every ExportMail call of this exporter, across databases and folders, and
        /// passed to ContinueMigration with each document's key.
        /// </summary>
        private readonly HybridSet<string> _exportedIds = new HybridSet<string>(true);

        public MailExporter(Configuration configuration, NotesSession session, UserConfiguration user,
            IUserStatistics userStatistics, IImportMonitor monitor) : base(configuration, session, user, userStatistics, monitor)
        {
        }

        public void ExportMailFolders(string[] databases)
        {
            ExportDatabases(databases, ExportMode.Mail, ExportFolders);
        }

        private void ExportFolders(NotesDatabase database, string path)
        {
            foreach (NotesView view in (object[])database.Views)
            {
                string name = view.Name;
                // The name and the decision are read before the view is released; ExportView then
                // opens the view again by that name.
                bool export = (view.IsFolder || FolderLocations.Map.ContainsKey(name)) && NotesItemReader.IsFolderMigrationAllowed(_configuration, name);
                Marshal.ReleaseComObject(view);
                if (export)
                {
                    ExportView(database, name, ExportMail, ExportMode.Mail, null, null);
                }
            }
        }

        private bool ExportMail(NotesDatabase database, NotesDocument doc, string folderName, ItemReader itemReader)
        {
            // The key is built from the document and the user, and it serves the skip check, the
            // result record and the export.
            string messageId = NotesAppointmentMigrator.FormatDocumentKey(doc, _userId);
            if (!ItemExporterBase.ContinueMigration(_configuration, messageId, _exportedIds, MessageType.Mail, _userStatistics, _userId))
            {
                return false;
            }

            DateTime created = NotesItemReader.ResolveDocumentDate(doc);
            if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, NotesItemReader.GetFirstItemText(doc, "Subject"), created))
            {
                return false;
            }

            ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, MessageType.Mail);
            using (NotesMailExporter2 exporter = new NotesMailExporter2(_configuration, Session, _user, messageId, MessageType.Mail))
            {
                try
                {
                    // A message already processed for this user is recorded as an existing
                    // success, is not counted in the statistics and is not exported again.
                    if (exporter.ItemHasBeenProcessed(_userId))
                    {
                        ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                        ire.Reason = "Email already exported.";
                        ire.Save(true);
                        return false;
                    }

                    // The addresses are read from the document's own items.
                    if (!exporter.ExportMessage(doc, database, new Dictionary<string, string>(), folderName, created, _userStatistics)
                        || !exporter.Save(true))
                    {
                        // A false from ExportMessage or Save ends the item without touching the
                        // success or failure counters.
                        return false;
                    }

                    ire.Details = exporter.GetItemDetails();
                    ire.Save(true);
                    _userStatistics.EmailExportSuccess++;
                    ItemCount++;
                    // The monitor is optional; when there is one, each saved message is reported
                    // with its original size.
                    ImportMonitor?.CheckImport(messageId, exporter.OriginalSize, _userStatistics, MessageType.Mail);
                    return true;
                }
                catch (ImportThreadException)
                {
                    // Rethrown so it stops the export rather than counting as one failed message.
                    throw;
                }
                catch (Exception ex)
                {
                    _userStatistics.EmailExportFailure++;
                    ItemExporterBase.SaveItemError(ire, messageId, MessageType.Mail, ex, null);
                    return false;
                }
            }
        }
    }
}
