/*
 * Wraps a Drive v2 service to fetch a single file's metadata. GetFile asks only for a fixed field
 * list, optionally enables shared-drive support, and runs the request through ExecuteWithRetry
 * with the configuration and a NotFound status list.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Net;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google.DriveApi;

public class GoogleDriveServiceWrapper : IGoogleDriveServiceWrapper
{
    private readonly Configuration _configuration;
    private readonly DriveService _defaultService;

    public GoogleDriveServiceWrapper(DriveService defaultService, Configuration configuration)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _defaultService = defaultService ?? throw new ArgumentNullException(nameof(defaultService));
    }

    /// <inheritdoc />
    public File GetFile(string id, bool supportsAllDrives = false)
    {
        // This partial-response field list limits what the Drive API returns; any File property
        // not listed comes back unset, so adding a new property read elsewhere needs it added
        // here.
        const string RequiredFields = "inheritedPermissionsDisabled, shortcutDetails, driveId, md5Checksum, copyable, " +
                              "description, downloadUrl, exportLinks, id, kind, labels, " +
                              "mimeType, createdDate, modifiedDate, fileSize, originalFilename, " +
                              "owners/isAuthenticatedUser, owners/emailAddress, parents(id, isRoot), title, writersCanShare," +
                              "capabilities(canDownload), ownedByMe";

        FilesResource.GetRequest request = _defaultService.Files.Get(id);
        request.Fields = RequiredFields;
        // Without this flag set to true, Drive v2 does not return items stored in shared drives.
        request.SupportsAllDrives = supportsAllDrives;
        // NotFound is passed to the retry helper as its status list alongside the configuration.
        return request.ExecuteWithRetry(_configuration, [HttpStatusCode.NotFound]);
    }
}
