/*
 * Lists every file visible to the user, or to a shared drive for group-folder users, page by page
 * through Drive v2. Each listed file goes to the inherited ShouldExportFile. Once all pages are
 * read, the stored ids are handed to the import monitor.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Export;
using MelveVia.Migrate.Migration.Google.Import;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.Interfaces;

internal sealed class DriveLinksParser : GoogleDriveReader
{

    internal DriveLinksParser(Configuration configuration, UserConfiguration user, GoogleAdminService adminServiceHelper, GoogleDriveAclReader driveAclParser, string? exclusiveAccountId, IUserStatistics? statsEmail, IImportMonitor? responder, bool reportMode, IFailedItemManager? failedItemManager) : base(configuration, user, adminServiceHelper, driveAclParser, exclusiveAccountId, statsEmail, responder, reportMode, failedItemManager)
    {
    }
    private static new readonly Logger Logger = LogManager.GetLogger("GoogleDriveLinksParser");

    protected override bool IsLinkParserExport() => true;

    internal override void ExportDocuments()
    {
        try
        {
            _stats.UpdateStatus("Link Parser Scanning Drive Files", MigrationState.Starting);

            // The returned id serves both as the fallback root and as the shared drive id for
            // group-folder users.
            string rootresolveid = PrepareExport();


            // Order of choice: a configured DocumentsPath wins, then the shared drive id, else the
            // Drive alias "root".
            _rootResourceFolder = HasDocumentsPath ? _user.DocumentsPath : _isGroupFolderUser ? rootresolveid : "root";

            var listRequest = _driveService.Files.List();

            listRequest.Q = GoogleDriveLinksParserQuery.Build(_isGroupFolderUser);

            // Limits each response to these file properties plus nextPageToken, which the paging
            // loop below depends on.
            listRequest.Fields = "items(inheritedPermissionsDisabled,shortcutDetails, driveId, md5Checksum, copyable, description, downloadUrl, exportLinks, id, kind, labels, mimeType, createdDate, modifiedDate, fileSize, originalFilename, owners/isAuthenticatedUser,owners/emailAddress,parents(id, isRoot),title,writersCanShare,capabilities(canDownload)),nextPageToken";
            listRequest.SupportsAllDrives = _isGroupFolderUser;

            if (_isGroupFolderUser)
            {
                // export from shared drive
                listRequest.DriveId = rootresolveid;
                listRequest.IncludeItemsFromAllDrives = true;
                // With DriveId set, corpora "drive" keeps the listing to that single shared drive.
                listRequest.Corpora = "drive";
            }


            string? nextPageToken = null;
            do
            {
                // The first request sends a null token, and the loop stops once a response carries
                // no next token.
                listRequest.PageToken = nextPageToken;
                FileList result = listRequest.ExecuteWithRetry(_configuration, callerMemberName: "ExportDocuments");

                nextPageToken = result.NextPageToken;

                // A page can come back without items, so it is skipped rather than iterated.
                if (result.Items != null)
                {
                    foreach (var file in result.Items)
                    {
                        ShouldExportFile(file, false, null);
                    }
                }
            } while (nextPageToken != null);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error in ExportDocuments");
            // Rethrowing means ProcessStoredIds below is reached only after every page was read
            // without error.
            throw;
        }
        
        ImportMonitor?.ProcessStoredIds(_stats!, MessageType.DriveFiles, new Dictionary<string, object>
        {
            ["RemoveTeamDriveDefaultOrganizers"] = _configuration.RemoveTeamDriveDefaultOrganizers
        });

    }


}
