/*
 * Declares an importer that takes documents by id, by batch, from channel messages or by document
 * id with recipients, and then finishes with PostImport. Each processing call takes the caller's
 * IUserStatistics.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface IOneDriveImporter
{
    List<UploadedDocument> ProcessChannelMessages(IUserStatistics statistics, string source);
    /// <summary>
    /// Returns the uploaded documents; the recipients list of AclItem is passed in alongside the
    /// source.
    /// </summary>
    List<UploadedDocument> ProcessDocumentId(IUserStatistics statistics, string source, List<AclItem> recipients);

    /// <summary>
    /// Same parameters as ProcessBatch plus isManagedBatch, which defaults to false; exceptions
    /// from worker threads are handed to threadExceptionCallback rather than returned.
    /// </summary>
    void ProcessDocuments(IUserStatistics statistics, List<string> ids, Action<Exception> threadExceptionCallback,
        DisposableStreamGetter streamGetterGetter, bool foldersOnly,
        GetRefreshedSourceFileHash refreshFileHash, bool isManagedBatch = false);

    void PostImport();

    void ProcessBatch(IUserStatistics statistics, List<string> batchIds, Action<Exception> threadExceptionCallback,
        DisposableStreamGetter streamGetterGetter, bool foldersOnly,
        GetRefreshedSourceFileHash refreshFileHash);
}
