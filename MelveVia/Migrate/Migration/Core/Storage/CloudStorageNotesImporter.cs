/*
 * Copies the user's locally stored notes to cloud storage when note processing is enabled. Each
 * note entry is loaded and then checked against storage using the SHA1 of its id. It is then
 * either recorded as already existing or uploaded as a body file plus JSON metadata, and a result
 * is recorded for each note. Upload failures are recorded without stopping the remaining notes.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageNotesImporter : CloudStorageImporter
    {
        public CloudStorageNotesImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Notes, typeof(InternalNote))
        {
        }

        private static readonly Logger _log = LogManager.GetLogger("CloudStorageNotesImporter");

        public void ProcessNotes()
        {
            // When note processing is off for the user, nothing is done and no status is updated.
            if (_userConfiguration.ProcessNotes)
            {
                _userStatistics.UpdateStatus("Processing Notes", MigrationState.InProgress);
                _log.Info("Processing Notes");

                ProcessNotesFromObjectStorage();
            }
        }

        private void ProcessNotesFromObjectStorage()
        {
            _log.Debug("Processing Notes From Local Storage");

            foreach (var entry in _dbAccess.GetEntries("Note", _userId))
            {
                var note = new InternalNote(_configuration, _userId);
                // Load runs outside ProcessNote's try block, so a load failure propagates out of
                // the loop and ends processing of the remaining notes.
                note.Load(entry.Id);
                ProcessNote(note);
            }
        }

        private void ProcessNote(InternalNote note)
        {
            try
            {
                // Unlike mail, the hash uses only the note id, with no source-id variant.
                var hashId = Common.StringUtil.SHA1(note.Id);

                var exists = DoesItemAlreadyExist(null, hashId, StorageObjectType.Notes);

                if (exists)
                {
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                        new[] { new BatchResult(note.Id, ItemResult.RESULT_SUCCESS_EXISTS, ResultConstants.AlreadyExists, $"Subject: {note.Subject}", null) },
                        MessageType.Note, new[] { new ImportMessageBase(note.Id, 0) }, _userId, false, false, true
                    );

                    return;
                }

                _log.Debug("Uploading Notes Data {0}", note.Id);
                UploadNote(note);

                // The recorded size is 0 for uploaded notes as well as for existing ones.
                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                    new[] { new BatchResult(note.Id, ItemResult.RESULT_SUCCESS, ResultConstants.Success, $"Subject: {note.Subject}", null) },
                    MessageType.Note, new[] { new ImportMessageBase(note.Id,0) }, _userId, false, false, true
                );
            }
            catch (Exception ex)
            {
                // Any failure from the existence check or the upload becomes a failure result for
                // this note, and the loop moves on to the next one.
                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                    new[] { new BatchResult(note.Id, ItemResult.RESULT_FAILURE, ex.Message, $"Subject: {note.Subject}") },
                    MessageType.Note, _userId);
            }
        }

        private void UploadNote(InternalNote note)
        {
            try
            {
                _log.Debug("Uploading Notes Data for {0}", note.Id);

                // Both the extension and the BodyIsHtml flag depend on BodyHtmlText holding
                // non-whitespace. The exporter reads the flag back with bool.Parse, so only "True"
                // or "False" are written.
                var extension = string.IsNullOrWhiteSpace(note.BodyHtmlText) ? ".txt" : ".html";
                var objectType = StorageFileObjectType.None;
                var metaData = new Dictionary<string, string>
                {
                    { "BodyIsHtml", string.IsNullOrWhiteSpace(note.BodyHtmlText) ? "False" : "True" }
                };

                var refs = BuildContentReferences(true, note.Id, StorageObjectType.Notes, extension, null,
                    string.Empty, objectType, metaData, string.Empty);

                // With BodyHtmlText "  " and BodyPlainText "hi", the extension is ".txt", the flag
                // is "False" and "hi" is uploaded. If the plain text is null as well,
                // Encoding.UTF8.GetBytes throws ArgumentNullException, which ends as a failure
                // result.
                var data = string.IsNullOrWhiteSpace(note.BodyHtmlText) ? note.BodyPlainText : note.BodyHtmlText;
                var bytes = Encoding.UTF8.GetBytes(data);
                _storageService.UploadObject(refs.File, bytes);

                // The note itself is serialised as the JSON metadata through a custom contract
                // resolver, after the body file has been uploaded.
                using var stream = _storageService.GenerateJsonMetaDataStream(note, Formatting.Indented, new ExcludeContentContractResolver());
                _storageService.UploadObject(refs.Json, stream, false);
            }
            catch (Exception ex)
            {
                // The rethrow after logging lets ProcessNote record the failure result.
                _log.Error(ex, "Failure uploading note {0}", note.Id);
                throw;
            }
        }
    }
}
