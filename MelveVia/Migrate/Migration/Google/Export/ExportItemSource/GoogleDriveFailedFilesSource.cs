/*
 * Re-reads Drive files recorded as failed for one user and one message type, so they can be
 * exported again. EnumerateFiles fetches the failed-item records, takes the stored Drive file id
 * from each one, looks the file up through the Drive wrapper and yields the files that are still
 * there. Records without a usable id are logged and skipped. Ids the source no longer returns are
 * written back as new failed items by GetFileFromSourceFail, which also increments the failure
 * counter that matches the message type.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.DriveApi;
using Google.Apis.Drive.v2.Data;
using NLog;
using File = Google.Apis.Drive.v2.Data.File;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google.Export.ExportItemSource
{
    public class GoogleDriveFailedFilesSource : IGoogleDriveFailedFilesSource
    {
        private readonly Configuration _configuration;
        private readonly IFailedItemManager _failedItemManager;
        private readonly UserConfiguration _user;
        private readonly IGoogleDriveServiceWrapper _googleDriveService;
        private readonly IUserStatistics _statistics;
        private readonly Logger _logger;
        private readonly bool _supportsTeamDrives;
        private readonly MessageType _failedItemMessageType;

        public GoogleDriveFailedFilesSource(Configuration configuration, IFailedItemManager failedItemManager,
            UserConfiguration user, IGoogleDriveServiceWrapper googleDriveService, IUserStatistics statistics, bool supportsTeamDrives, MessageType failedItemMessageType)
        {
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
            _failedItemManager = failedItemManager ?? throw new ArgumentNullException("failedItemManager");
            _user = user ?? throw new ArgumentNullException("user");
            _googleDriveService = googleDriveService ?? throw new ArgumentNullException("googleDriveService");
            _statistics = statistics ?? throw new ArgumentNullException("statistics");
            _supportsTeamDrives = supportsTeamDrives;
            _failedItemMessageType = failedItemMessageType;
            // Logs under the name GoogleDriveReader rather than this class's name, so logging
            // rules for that name apply here.
            _logger = LogManager.GetLogger("GoogleDriveReader");
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. The record list is then copied
        /// once, so records added during enumeration are not seen.
        /// </summary>
        public IEnumerable<File> EnumerateFiles()
        {
            List<FailedItemRetry> failedFiles = _failedItemManager.GetFailedItems(_configuration, _user.ImportName, _failedItemMessageType, _user.ExportName).ToList();
            _logger.Debug("Found {Count} failed file documents.", failedFiles.Count);

            foreach (FailedItemRetry failedFile in failedFiles)
            {
                string fileId = null;
                // A false return and a null id are both treated as unusable.
                if (!GoogleFailedItemHelper.GetDocument(failedFile.SourceIds, ref fileId) || fileId == null)
                {
                    _logger.Error("Unable to obtain google drive file id for failed item: {FailedItemId}. Skipping..", failedFile.Id);
                    continue;
                }

                // A null result is taken to mean the file is no longer in the source.
                File file = _googleDriveService.GetFile(fileId, _supportsTeamDrives);
                if (file == null)
                {
                    GetFileFromSourceFail(fileId, "File was not found in the source.");
                    continue;
                }

                yield return file;
            }
        }

        /// <summary>
        /// The fileTitle argument goes to the log and into the result's Reason. The only caller
        /// passes a fixed not-found message.
        /// </summary>
        private void GetFileFromSourceFail(string fileId, string fileTitle)
        {
            _logger.Warn("Failed item with id {FileId} not found in the source. Requing as a failed item ({FileTitle})", fileId, fileTitle);
            // Example: file id abc with import name target gives the failed item id abc_target.
            string failedItemId = fileId + "_" + _user.ImportName;
            ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, failedItemId, _user.ImportName, _failedItemMessageType);
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = fileTitle;
            itemResult.Details = "Document " + fileId;
            itemResult.FailedItem = _failedItemManager.CreateFailedItemRetry(_configuration, _user.ImportName, failedItemId, _failedItemMessageType, GoogleFailedItemHelper.CreateDocumentDictionary(fileId), _user.ExportName);
            itemResult.Save(true);

            // Only LinkParser counts toward the link parser statistic; every other message type
            // counts as a document export failure.
            if (_failedItemMessageType == MessageType.LinkParser)
			{
                _statistics.LinkParserExportFailure++;
            }
            else
			{
                _statistics.DocumentExportFailure++;
            }
        }
    }
}
