using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public partial class BackupRestoreAppointmentExporter
    {
        /// <summary>
        /// Saves one backed-up appointment, read whole from its metadata object, under an id made
        /// for this restore and user; an appointment seen before in this run, or without metadata,
        /// is skipped. A failure is logged and the page goes on.
        /// </summary>
        private void ExportAppointment(BackupAppointmentItem item)
        {
            if (Controller.Stop)
            {
                throw new CoreExportException(WorkItemProgress.MigrationJobStopped);
            }

            try
            {
                if (!_exportedIds.Add(item.Id))
                {
                    _logger.Trace("Duplicate source item, skipping item with id {0}", item.Id);
                    return;
                }

                InternalAppointment appointment = GetObjectFromMetadata<InternalAppointment>(item.MetadataReference);
                if (appointment == null)
                {
                    _logger.Warn("Appointment metadata not found for metadata reference {0}.", item.MetadataReference);
                    return;
                }

                appointment.Id = SHA1(appointment.Id);
                appointment.SetConfiguration(_configuration);
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, appointment.Id);

                using ICloudStorageItemExporter cloudStorageItemExporter = _cloudStorageItemExporterFactory.BuildCloudStorageItemExporter(
                    _configuration, _userConfiguration, _userStatistics, appointment.Id, MessageType.Appointment);
                // The metadata object already holds the whole appointment, so there is no content
                // to fetch.
                cloudStorageItemExporter.SaveAppointment(null, appointment, (storageObject, loaded) => { }, _email);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occurred while exporting appointment {0}.", item.Id);
            }
        }
    }
}
