/*
 * Turns Notes calendar documents into saved internal appointments. ExportCalendars walks the
 * ($Calendar) view of each given database, and ExportCalendarsForUser walks every configured
 * resource view of one database with a resource reader. Both send each document to
 * ExportAppointment, which asks ContinueMigration whether to go on, records appointments that
 * already exist as successes, saves new ones and counts successes and failures in the user's
 * statistics. The _exportedIds set is shared across all the views and databases one exporter
 * walks.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Domino;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Exports the calendar entries of the user's Notes mail databases, or a resource's
    /// reservations from the resource database.
    /// </summary>
    internal sealed class CalendarExporter : NotesItemExporter
    {
        private const string CALENDAR_VIEW = "($Calendar)";
        /// <summary>
        /// One set for the whole exporter, passed to ContinueMigration for every document in every
        /// view and database.
        /// </summary>
        private readonly HybridSet<string> _exportedIds = new HybridSet<string>(true);

        public CalendarExporter(Configuration configuration, NotesSession session, UserConfiguration user,
            IUserStatistics userStatistics, IImportMonitor monitor) : base(configuration, session, user, userStatistics, monitor)
        {
        }

        public void ExportCalendars(string[] databases)
        {
            // The reader is null here, so ExportAppointment builds each appointment with
            // NotesAppointmentMigrator.BuildAppointment.
            ExportDatabases(databases, ExportMode.Calendar,
                (database, path) => ExportView(database, CALENDAR_VIEW, ExportAppointment, ExportMode.Calendar, null, null));
        }

        /// <summary>
        /// Walks the configured resource views for the documents listed under the resource's name.
        /// </summary>
        public void ExportCalendarsForUser(string database)
        {
            ExportDatabases(new[] { database }, ExportMode.Calendar, (db, path) =>
            {
                foreach (string viewName in _configuration.NotesResourceViews)
                {
                    ExportView(db, viewName, ExportAppointment, ExportMode.Calendar, BuildResourceAppointment, _user.ExportName);
                }
            });
        }

        private object BuildResourceAppointment(NotesDocument doc, string identifier)
        {
            return NotesAppointmentMigrator.BuildResourceAppointment(_configuration, Session, doc, _userStatistics, identifier, _user);
        }

        private bool ExportAppointment(NotesDatabase database, NotesDocument doc, string viewName, ItemReader itemReader)
        {
            string identifier = NotesAppointmentMigrator.FormatDocumentKey(doc, _userId);
            // A false return means the document is not counted as exported.
            if (!ItemExporterBase.ContinueMigration(_configuration, identifier, _exportedIds, MessageType.Appointment, _userStatistics, _userId))
            {
                return false;
            }

            ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, identifier, _userId, MessageType.Appointment);
            try
            {
                // The existence check comes before the document is read, so an appointment saved
                // earlier is recorded as an existing success and is not built again.
                if (new InternalAppointment(_configuration, _userId) { Id = identifier }.Exists())
                {
                    ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                    ire.Reason = "Appointment already exported.";
                    ire.Save(true);
                    return false;
                }

                // Entries out of the date range, or not the resource's own, come back null.
                InternalAppointment appointment = itemReader != null
                    ? (InternalAppointment)itemReader.Invoke(doc, identifier)
                    : NotesAppointmentMigrator.BuildAppointment(_configuration, Session, doc, _userStatistics, identifier, _userId);
                // No result record is saved in this case, and no count changes.
                if (appointment == null)
                {
                    return false;
                }

                ire.Details = string.Format("Date: {0}, Subject: {1}", appointment.StartDate, appointment.Title);
                appointment.Save();
                ire.Save(true);
                _userStatistics.AppointmentExportSuccess++;
                // ItemCount only grows for newly saved appointments.
                ItemCount++;
                return true;
            }
            catch (ImportThreadException)
            {
                // Rethrown so the general handler below neither counts it as a failure nor saves
                // it as an item error.
                throw;
            }
            catch (Exception ex)
            {
                _userStatistics.AppointmentExportFailure++;
                ItemExporterBase.SaveItemError(ire, identifier, MessageType.Appointment, ex, null);
                return false;
            }
        }
    }
}
