/*
 * Reads notes back out of cloud storage. ProcessNotes lists the metadata objects under each notes
 * prefix for the export user and domain, and GetNoteFromObject turns each object into an
 * InternalNote. Notes that cannot be read, have no id, or were already seen are skipped. The rest
 * are saved through CloudStorageItemExporter, with SaveNoteBodyFromData supplying the body. The
 * set of exported ids lives only for one ProcessNotes call.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageNoteExporter : CloudStorageExporter
    {
        public CloudStorageNoteExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService) 
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Notes)
        {
        }

        private static readonly Logger _log = LogManager.GetLogger("CloudStorageNoteExporter");

        public void ProcessNotes()
        {
            _userStatistics.UpdateStatus("Exporting Notes", MigrationState.InProgress);
            // A fresh de-duplication set for each run, which the finally block clears whether the
            // export succeeds or fails.
            _exportedIds = new Common.HybridSet<string>(true);

            try
            {
                var prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);

                foreach (var prefix in prefixes)
                {
                    _storageService.ListObjects(prefix, (list) =>
                    {
                        foreach (var obj in list)
                        {
                            GetNoteFromObject(obj);
                        }

                    });
                }
            }
            catch (Exception ex)
            {
                // After a stop request the error is not logged but is still rethrown.
                if (!Controller.Stop)
                {
                    _log.Error(ex, "Error thrown exporting contacts");
                }

                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        private void GetNoteFromObject(InternalCloudStorageObject obj)
        {
            if (Controller.Stop)
            {
                // Cancellation is signalled by throwing from inside the listing callback, which
                // reaches the catch in ProcessNotes.
                throw new Exception("User cancelled export");
            }

            var note = GetObjectFromMetadata<InternalNote>(obj.Id);

            if (note == null)
            {
                _log.Warn("Failed to get note from Object: {0}", obj.Url);
                return;
            }

            if (string.IsNullOrEmpty(note.Id))
            {
                _log.Warn("Contacts Object Id is empty");
                return;
            }

            // Add returns false for an id already exported in this run, so a note listed under
            // more than one prefix is saved only once.
            if (!_exportedIds.Add(note.Id))
            {
                return;
            }

            using var itemExporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, note.Id, MessageType.Note);
            itemExporter.SaveNote(obj, note, SaveNoteBodyFromData);
        }

        private void SaveNoteBodyFromData(InternalCloudStorageObject obj, InternalNote note)
        {
            string data = null;

            // The body is read in full as text from the object referenced by the metadata object.
            using (var sr = _storageService.DownloadObject(obj.GetRefObjectName()).Stream)
            using (var reader = new StreamReader(sr))
            {
                data = reader.ReadToEnd();
                _log.Debug("Retrieved Notes Body: {0}", note.Id);
            }

            // BodyIsHtml is written by the notes importer. "True" puts the body in the HTML field
            // and empties the plain field, "False" does the reverse, and bool.Parse throws on any
            // other non-empty value. With no value, the whole body is treated as plain text.
            var metadataValue = obj.GetMetadata("BodyIsHtml");
            if (!string.IsNullOrEmpty(metadataValue))
            {
                var bodyIsHtml = bool.Parse(metadataValue);
                note.BodyHtmlText = bodyIsHtml ? data : string.Empty;
                note.BodyPlainText = bodyIsHtml ? string.Empty : data;
                return;
            }

            note.BodyPlainText = data;
        }
    }
}
