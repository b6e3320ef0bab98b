/*
 * Declares the read operations against Box: streaming a byte range of a document through a temp
 * file, reading folder details, listing a folder's items, getting an item's collaborations and
 * listing users, plus a SetUp step.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box.Interface;

public interface IBoxServiceReader
{
    /// <summary>
    /// Fetch Box Stream Document
    /// </summary>
    /// <param name="tempFile">Temp file to stream to</param>
    Stream GetBoxStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
    BoxCollection<BoxCollaboration> GetCollaborations(BoxItem item, string itemName);
    BoxFolder GetFolderInformation(string folderId, NameValueCollection parameters = default);
    BoxFolder GetFolderInformationFull(string folderId);
    List<BoxItem> ListFolder(string folderId);
    /// <summary>
    /// The filter term and the cancellation token both default to null, so callers may pass only
    /// the limit.
    /// </summary>
    List<BoxUser> GetUsers(int limit, string? filterTerm = default, CancellationToken? cancellationToken = default);
    void SetUp();
}
