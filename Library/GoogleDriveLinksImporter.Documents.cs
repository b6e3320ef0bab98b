using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// The other half of GoogleDriveLinksImporter: its state, the accounts documents are processed
/// as, and the work on one document: find the file it was migrated to, rewrite the links in it
/// (Google editors through the link updater, Office files through the OOXML rewriter) and keep
/// the file's modified date.
/// </summary>
internal sealed partial class GoogleDriveLinksImporter
{
    private readonly GoogleAdminService _googleAdmin;
    private readonly GoogleUserDriveChecker _userDriveChecker;
    private readonly bool _multiFolderMode;

    /// <summary>The shared drive written to in multi-folder mode ("root" until it is resolved).</summary>
    private string _orgUnitId = "root";

    /// <summary>The shared drive root's permissions, shared with the file importer, and their lock.</summary>
    private readonly Dictionary<string, DriveAclEnum> _orgUnitPath = new Dictionary<string, DriveAclEnum>(StringComparer.OrdinalIgnoreCase);
    private readonly object _targetDriveId = new object();

    private IUserStatistics _status;
    private DriveService _client;

    /// <summary>
    /// In multi-folder mode documents are processed in turn as the administrator and the default
    /// organizers of the shared drives, which share the API quota between them.
    /// </summary>
    private void SetExportPlan()
    {
        _sharedDrivesListIndex.Clear();
        if (!_multiFolderMode)
        {
            return;
        }

        foreach (var account in new[] { _configuration.GMailAdminName }.Concat(_configuration.TeamDriveDefaultOrganizers ?? new List<string>())
                     .Where(a => !string.IsNullOrEmpty(a)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            _sharedDrivesListIndex.Enqueue(account);
        }
    }

    /// <summary>The shared drive named by the user (its id or its name).</summary>
    private Drive GetTopOrgOfDefaultUser(string importName, bool? performLicenseCheck)
    {
        return new SharedDriveResolver(_configuration).Resolve(importName, false)
               ?? throw new GoogleImporterException($"Shared drive {importName} was not found");
    }

    private void ImportDoc(DisposableStreamGetter getStream, InternalDocument doc, Action<Exception> errorCallback, bool foldersOnly,
        GetRefreshedSourceFileHash getSrcHash, string serviceEmail, ref Exception threadException, ThreadCountMonitor threadCounter,
        int currentThreadCount)
    {
        try
        {
            var destination = _importLog.GetDestinationDocumentsBySourceId(doc.OriginalLocation).FirstOrDefault();
            if (destination == null)
            {
                _logger.Debug("Document {DocumentId} has no migrated file, its links are not updated", doc.Id);
                ItemResultsHelper.ProcessResults(_configuration, null, _status, new[]
                {
                    new BatchResult(doc.Id, (int)HttpStatusCode.NotFound, "The document has not been migrated", null, null)
                }, GetReportType(), _userId);
                return;
            }

            var request = _serviceFactory.Drive(serviceEmail, false).Files.Get(destination.DestinationId);
            request.SupportsAllDrives = _multiFolderMode;
            request.Fields = "id,mimeType,fileSize";
            var file = request.ExecuteWithRetry(_configuration);

            var modified = _datePreserver.Capture(file.Id, serviceEmail);
            var result = GoogleLinkUpdater.IsSupportedMimeType(file.MimeType)
                ? _linkUpdater.UpdateLinks(file.Id, file.MimeType, serviceEmail)
                : _ooxmlRewriter.RewriteLinks(file.Id, file.MimeType, serviceEmail, file.FileSize);
            if (result.LinksReplaced > 0)
            {
                _datePreserver.Restore(file.Id, serviceEmail, modified);
            }

            if (_status?.LinkParserStats != null)
            {
                LinkParserStatisticsRecorder.Record(_status, result);
            }

            ItemResultsHelper.ProcessResults(_configuration, null, _status, new[]
            {
                result.Failed
                    ? new BatchResult(doc.Id, (int)HttpStatusCode.InternalServerError, result.FailureReason, null, null)
                    : new BatchResult(doc.Id, (int)HttpStatusCode.OK, $"{result.LinksReplaced} links replaced", null, null)
            }, GetReportType(), _userId);
        }
        catch (Exception e)
        {
            _logger.Warn(e, "Unable to update the links of document {DocumentId}: {Message}", doc.Id, e.Message);
            Interlocked.CompareExchange(ref threadException, e, null);
        }
        finally
        {
            threadCounter.Decrement();
        }
    }
}
