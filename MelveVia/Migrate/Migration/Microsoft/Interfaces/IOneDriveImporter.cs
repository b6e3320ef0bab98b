/*
 * Declares the document importer: single sources return UploadedDocument lists, while
 * ProcessDocuments and ProcessBatch work through id lists and return nothing. PostImport and
 * CompleteUserImport are separate closing calls.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IOneDriveImporter
{
    List<UploadedDocument> ProcessChannelMessages(IUserStatistics statistics, string source);
    List<UploadedDocument> ProcessDocumentId(IUserStatistics statistics, string source, List<AclItem> recipients);
    /// <summary>
    /// This returns nothing, so any error reaches the caller only through the
    /// threadExceptionCallback it supplies.
    /// </summary>
    void ProcessDocuments(IUserStatistics statistics, List<string> ids, Action<Exception> threadExceptionCallback,
        DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false);

    void PostImport();
    void CompleteUserImport();
    /// <summary>
    /// Takes the same inputs as ProcessDocuments, but without the isManagedBatch flag.
    /// </summary>
    void ProcessBatch(IUserStatistics statistics, List<string> batchIds, Action<Exception> threadExceptionCallback,
        DisposableStreamGetter streamGetterGetter, bool foldersOnly, GetRefreshedSourceFileHash refreshFileHash);
}
