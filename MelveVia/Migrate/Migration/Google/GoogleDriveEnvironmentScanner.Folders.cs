using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.Drive.v2;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

// The walking half of the Drive scanner: the folder walk, the migratable check of a file and the
// handling of a failed user.
public partial class GoogleDriveEnvironmentScanner
{
    private const string FolderMimeType = "application/vnd.google-apps.folder";

    /// <summary>
    /// Lists the children of a folder page by page and reports each one: folders are counted,
    /// reported and walked in turn; files are reported when CheckIsMigratable accepts them. Every
    /// visited id is remembered, so ProcessOrphanedFolders leaves them out. On a shared drive the
    /// listing is scoped to the drive.
    /// </summary>
    private void GetFolderRecursive(DriveService service, GoogleDriveScanProcessUserContext context, string folderId,
        string? parentPath, bool isTopLevel, bool isSharedDrive, string? driveId)
    {
        SetProcessedFileId(context, folderId);
        var listRequest = service.Files.List();
        listRequest.Q = $"'{folderId}' in parents and trashed = false";
        listRequest.MaxResults = isSharedDrive ? _configuration.ExportGoogleDriveMaxItems : _configuration.ImportGoogleDriveMaxItems;
        listRequest.Fields =
            "items(appDataContents,copyable,description,id,kind,labels,mimeType,createdDate,modifiedDate,originalFilename,fileSize,owners/isAuthenticatedUser,owners/emailAddress,parents(id,isRoot),title,writersCanShare,driveId),nextPageToken";
        if (isSharedDrive)
        {
            listRequest.SupportsAllDrives = true;
            listRequest.IncludeItemsFromAllDrives = true;
            listRequest.Corpora = "drive";
            listRequest.DriveId = driveId;
        }

        var folders = new List<(string Id, string Path)>();
        do
        {
            var results = listRequest.ExecuteWithRetry(_configuration, new List<HttpStatusCode> { HttpStatusCode.NotFound },
                ReturnBehaviour.Null, null, -1, default, ScopeMessageType.Unknown, null, "GetFolderRecursive");
            if (results?.Items == null)
            {
                break;
            }

            listRequest.PageToken = results.NextPageToken;
            foreach (var item in results.Items)
            {
                if (item.AppDataContents == true || item.Labels is { Trashed: true })
                {
                    continue;
                }

                var path = GetMigratableName(parentPath, item) ?? item.Title;
                var isFolder = FolderMimeType.Equals(item.MimeType);
                SetProcessedFileId(context, item.Id);
                if (isFolder)
                {
                    AddUniqueFolderIfNotCounted(context, item);
                    ProcessItem(service, context, folderId, parentPath, isSharedDrive, item, true, path);
                    folders.Add((item.Id, path));
                }
                else if (CheckIsMigratable(context, item, isSharedDrive, false))
                {
                    ProcessItem(service, context, folderId, parentPath, isSharedDrive, item, false, path);
                }
            }
        } while (!string.IsNullOrEmpty(listRequest.PageToken));

        if (isTopLevel)
        {
            _logger.Debug("Scanned top folder {FolderId} of {User}: {FolderCount} sub-folders", folderId, context.ExportName, folders.Count);
        }

        foreach (var (id, path) in folders)
        {
            GetFolderRecursive(service, context, id, path, false, isSharedDrive, driveId);
        }
    }

    /// <summary>
    /// Counts a file and tells whether it would be migrated. Files the user does not own (outside
    /// a shared drive) are left to their owner's scan and not counted. A file the document rules
    /// (dates, extensions, types) leave out is counted as skipped. Folders always pass.
    /// </summary>
    private bool CheckIsMigratable(GoogleDriveScanProcessUserContext context, File item, bool isSharedDrive, bool isFolder)
    {
        if (isFolder || FolderMimeType.Equals(item.MimeType))
        {
            return true;
        }

        if (!isSharedDrive && item.Owners != null && item.Owners.Count > 0 && !item.Owners.Any(owner => owner.IsAuthenticatedUser == true))
        {
            return false;
        }

        _statistics.Entity.TotalFileCount++;
        var size = item.FileSize ?? 0L;
        _statistics.Entity.TotalFileSize += size;

        var extension = Path.GetExtension(item.OriginalFilename ?? item.Title ?? string.Empty).TrimStart('.');
        var passes = CheckDocumentRules(new DocumentFilterModel
        {
            Created = item.CreatedDateDateTimeOffset?.UtcDateTime ?? default,
            Extension = extension,
            IsFolder = false,
            LastModified = item.ModifiedDateDateTimeOffset?.UtcDateTime ?? default,
            MessageId = GetMessageId(item.Id, context.ExportName),
            MimeType = item.MimeType,
            Title = item.Title,
            UserId = context.ExportName
        });
        if (!passes)
        {
            _statistics.Entity.TotalSkippedFileCount++;
            context.TotalSkippedFilesCount++;
            return false;
        }

        context.UserFilesCount++;
        _statistics.AddUniqueFile(item.Id, size);
        context.TotalFileSize += size;
        return true;
    }

    /// <summary>
    /// Records a failed user scan: the error goes to the statistics at user level and, when no
    /// report row was written for the user yet, a failed row is written.
    /// </summary>
    private void HandleGlobalException(Exception exception, ItemToScan item, bool writeReportRow)
    {
        _logger.Error(exception, "Google Drive scan failed for {User} | Details: {Details}", item?.ExportUserName,
            exception.GetFlattenedMessage());
        AddError(item?.ExportUserName, exception.Message, true);
        if (writeReportRow)
        {
            WriteFailedUserRow(item);
        }
    }
}
