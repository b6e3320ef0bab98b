using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    /// <summary>
    /// The per-document half: the title check, the revision match by hash and the upload of one
    /// document's content object and JSON metadata object.
    /// </summary>
    public partial class CloudStorageDocumentImporter
    {
        /// <summary>
        /// The first title seen under each parent folder, keyed case-insensitively, so that a later
        /// title differing only by case is found.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _titlesByParent = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the document's title (the file name when it has none). casingSensitivityIssue
        /// is set when another document of the same parent folder already holds this title in
        /// another casing; the same document seen again is no clash.
        /// </summary>
        private string TitleSanityCheck(InternalDocument doc, ref bool casingSensitivityIssue)
        {
            var title = string.IsNullOrEmpty(doc.Title) ? doc.FileName ?? string.Empty : doc.Title;
            var key = (doc.ParentFolders?.FirstOrDefault() ?? string.Empty) + "/" + title;
            var firstTitle = _titlesByParent.GetOrAdd(key, title);

            casingSensitivityIssue = !string.Equals(firstTitle, title, StringComparison.Ordinal);

            return title;
        }

        /// <summary>
        /// True when the document stored before under this id holds the same content hash as the
        /// one now being imported. No stored object, or no hash, never matches.
        /// </summary>
        private bool HasMatchingRevisionsByHash(InternalDocument doc, InternalCloudStorageObject csObject, CloudStorageContentReferences storageContentReferences)
        {
            var hash = storageContentReferences.Json.MetaData["Hash"];

            if (csObject == null || string.IsNullOrEmpty(hash))
            {
                return false;
            }

            // The previous document's metadata stream holds the hash it was stored with.
            using Stream stream = _storageService.DownloadObject(csObject.Id, StreamType.MemoryStream).Stream;
            var previous = _storageService.CreateInternalObjectFromJsonMetaDataStream<InternalDocument>(stream, _userId);

            Logger.Trace("Document id: {0} stored hash {1}, new hash {2}", doc.Id, previous?.Hash, hash);

            return previous != null && string.Equals(previous.Hash, hash, StringComparison.Ordinal);
        }

        /// <summary>
        /// Uploads one document: a file's content object first, then its JSON metadata object, and
        /// records the result. A folder has no content object. Without a source stream getter
        /// (Takeout) the content is the document's own bytes.
        /// </summary>
        private void ActionProcessDocument(InternalDocument doc, Interfaces.DisposableStreamGetter sourceStreamGetter, DisposableStreamGetterOptions options)
        {
            MessageType type = doc.IsFolder ? MessageType.DocumentFolder : MessageType.PersonalFolderDocument;
            var refs = BuildContentReferences(doc);
            var csObject = _storageService.GetCloudStorageObjectFromCache(refs.Json.ObjectName, doc.Id);

            if (DocumentHasMatchingRevisionsByHash(doc, csObject, refs))
            {
                lock (_updateResultsLock)
                {
                    _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(doc.Id, ItemResult.RESULT_SUCCESS_EXISTS, ResultConstants.AlreadyExists, $"Title: {doc.Title}", null) },
                        type, new[] { new ImportMessageBase(doc.Id, 0) }, _userId, false, false, true);
                }

                return;
            }

            if (!doc.IsFolder)
            {
                if (!_storageService.IsValidFileSize(doc.FileSize))
                {
                    throw new NonRetryableException(new CoreImportException($"File size {doc.FileSize} is over the storage limit: {doc.Title}"));
                }

                if (sourceStreamGetter == null)
                {
                    _storageService.UploadObject(refs.File, doc.FileBytes ?? [], true);
                }
                else
                {
                    using var source = sourceStreamGetter(options);
                    using var content = source.Stream(doc, 0, doc.FileSize);
                    _storageService.UploadObject(refs.File, content, true);
                }
            }

            using (var json = _storageService.GenerateJsonMetaDataStream(doc, Formatting.Indented))
            {
                _storageService.UploadObject(refs.Json, json, false);
            }

            PublishItemMetadata(doc, refs.Json.ObjectName, type);

            lock (_updateResultsLock)
            {
                _ = ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(doc.Id, ItemResult.RESULT_SUCCESS, ResultConstants.Success, $"Title: {doc.Title}", null) },
                    type, new[] { new ImportMessageBase(doc.Id, doc.FileSize) }, _userId, false, false, true);
            }
        }
    }
}
