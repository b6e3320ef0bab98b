/*
 * Declares the SharePoint Online import service: setup through Initialise or InitialiseLibrary,
 * folder mapping and folder import, file import, site metadata, batch closing and PostImport. The
 * list ids and site lists are exposed as read-only properties.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface ISharePointOnlineService
{
    Guid DocumentListUniqueId { get; }

    /// <summary>
    /// Keyed by each list's Guid.
    /// </summary>
    Dictionary<Guid, InternalSharePointList> SiteLists { get; }

    void FolderMap(Dictionary<string, InternalDocument> folderMap);

    /// <summary>
    /// Full overload: uploaded results are added to the caller's list, and isBatch, throwException
    /// and fileHashRetry default to false, false and 0.
    /// </summary>
    void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments, DisposableStreamGetter streamGetter,
        GetRefreshedSourceFileHash refreshFileHash, bool isBatch = false, bool throwException = false, int fileHashRetry = 0);

    void ImportFolders();

    void Initialise(bool isSitesMigration, bool isGoogleSharedDrive);

    void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive);

    void PostImport();

    void TestConnections();

    /// <summary>
    /// Shorter overload without a stream getter or hash refresher.
    /// </summary>
    void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments);

    void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId);

    /// <summary>
    /// Returns a bool instead of throwing to report its outcome.
    /// </summary>
    bool CloseBatch();
}
