/*
 * Groups failed file retries by library so that a retry pass covers only the affected libraries.
 * The constructor loads the failed ImportExportFile items for the user's import and export names
 * once. It decodes each item's source ids into a document item and buckets it under that item's
 * LibraryId. GetLists keeps the reader's libraries that have a bucket, and EnumerateFiles streams
 * one bucket. Both match on library.Id.ToString(), so a stored LibraryId must be written in that
 * same Guid string form.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.FailedItems.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Export;

public class SharePointFailedDocumentsSource
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private readonly Configuration _configuration;
    private readonly UserConfiguration _user;
    private readonly Microsoft.Interfaces.IOneDriveServiceReader _oneDriveServiceReader;
    /// <summary>
    /// Keys are library ids compared case-sensitively, since the default string comparer is used.
    /// Each list keeps failed items in the order the manager returned them.
    /// </summary>
    private readonly Dictionary<string, List<(FailedItemRetry Retry, O365FailedDocumentItem DocumentItem)>> _libraryDocuments;

    public SharePointFailedDocumentsSource(
        Configuration configuration,
        UserConfiguration user,
        IFailedItemManager failedItemManager,
        Microsoft.Interfaces.IOneDriveServiceReader oneDriveServiceReader)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _user = user ?? throw new ArgumentNullException(nameof(user));
        _oneDriveServiceReader = oneDriveServiceReader ?? throw new ArgumentNullException(nameof(oneDriveServiceReader));
        // LoadFailedItems reads _configuration and _user, so it must run after those fields are
        // assigned.
        _libraryDocuments = LoadFailedItems(failedItemManager);
    }

    public List<InternalSharePointList> GetLists()
    {
        return _oneDriveServiceReader.LibraryLists.Where(IsInScope).ToList();
    }

    /// <summary>
    /// Yields every failed file-retry row that belongs to the given library together with its
    /// document item, or an empty sequence when the library has none.
    /// </summary>
    public IEnumerable<(FailedItemRetry Retry, O365FailedDocumentItem DocumentItem)> EnumerateFiles(
        InternalSharePointList library)
    {
        // Because this is an iterator, the lookup and the warning run only when enumeration
        // starts, not when the method is called.
        if (!_libraryDocuments.TryGetValue(library.Id.ToString(), out var rows))
        {
            logger.Warn("No failed items found for library {LibraryId}", library.Id);
            yield break;
        }

        foreach (var row in rows)
        {
            yield return row;
        }
    }

    private Dictionary<string, List<(FailedItemRetry Retry, O365FailedDocumentItem DocumentItem)>> LoadFailedItems(IFailedItemManager failedItemManager)
    {
        var result = new Dictionary<string, List<(FailedItemRetry Retry, O365FailedDocumentItem DocumentItem)>>();
        foreach (var failedItem in failedItemManager.GetFailedItems(_configuration, _user.ImportName, Core.MessageType.ImportExportFile, _user.ExportName))
        {
            // One item whose document cannot be decoded throws, which aborts the whole load and so
            // the constructor.
            var documentItem = O365FailedItemHelper.GetFailedDocumentItem(_configuration.IsSharePointOnPremise(true), failedItem.SourceIds)
                ?? throw new ArgumentException("The source documents cannot be null");
            var libraryId = documentItem.LibraryId;

            if (result.TryGetValue(libraryId, out var existing))
            {
                existing.Add((failedItem, documentItem));
            }
            else
            {
                result.Add(libraryId, new List<(FailedItemRetry, O365FailedDocumentItem)> { (failedItem, documentItem) });
            }
        }

        return result;
    }

    /// <summary>
    /// A library counts as in scope only if at least one failed item was loaded for its id.
    /// </summary>
    private bool IsInScope(InternalSharePointList list)
    {
        return _libraryDocuments.ContainsKey(list.Id.ToString());
    }
}
