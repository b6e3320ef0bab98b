/*
 * Declares the SharePoint Online import target: Initialise and InitialiseLibrary prepare the site
 * and library, FolderMap and ImportFolders handle folders, and ImportFile uploads documents,
 * taking the caller's uploadedDocuments list.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface ISharePointOnlineService
{
    Guid DocumentListUniqueId { get; }
    Dictionary<Guid, InternalSharePointList> SiteLists { get; }
    void FolderMap(Dictionary<string, InternalDocument> folderMap);
    void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments,
        DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash refreshFileHash, bool isBatch = false, bool throwException = false, int fileHashRetry = 0);

    void ImportFolders();
    void Initialise(bool isSitesMigration, bool isGoogleSharedDrive);
    void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive);
    void PostImport();
    void CompleteUserImport();
    void TestConnections();
    /// <summary>
    /// This short overload has no stream getter, hash callback, batch flag or retry options.
    /// </summary>
    void ImportFile(InternalDocument document, List<UploadedDocument> uploadedDocuments);
    void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId);
    bool CloseBatch();
}
