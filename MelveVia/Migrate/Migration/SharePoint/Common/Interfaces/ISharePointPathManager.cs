using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// Provides path management for importing documents into SharePoint.
/// </summary>
public interface ISharePointPathManager
{
    /// <summary>
    /// Gets or sets a value indicating whether failed truncated folders should be created.
    /// </summary>
    bool ShouldCreateFailedTruncateFolder { get; set; }

    /// <summary>
    /// Initialises the specified folder map.
    /// </summary>
    /// <param name="folderMap">The folder map.</param>
    /// <param name="listUniqueId">The list unique identifier.</param>
    void Initialise(Dictionary<string, InternalDocument> folderMap, Guid listUniqueId);

    /// <summary>
    /// Gets the path of the folder for a given document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <returns>Folder import path.</returns>
    SharePointPathManagerFolderOutput GetFolderPath(InternalDocument document);

    /// <summary>
    /// Gets the path of the file for a given document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="userConfiguration">The configuration.</param>
    /// <param name="isRetry">The boolean if method call is retry or not.</param>
    /// <returns>File import path.</returns>
    SharePointPathManagerFileOutput GetFilePath(InternalDocument document, UserConfiguration userConfiguration, bool isRetry = false);


   /// <summary>
    /// Tries the get folder document by original path.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="item">The item.</param>
    /// <returns>True value on retrieved folder path otherwise false.</returns>
    bool TryGetFolderFileByOriginalLocation(InternalDocument document, out InternalSharePointItemImport item);

    /// <summary>
    /// Clears this instance.
    /// </summary>
    void Clear();

    /// <summary>
    /// Clears database connection on object cleanup.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Gets the path of the file for a given document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <returns>Email attachment import details.</returns>
    SharePointPathManagerEmailAttachmentOutput GetEmailPath(InternalDocument document);


    /// <summary>
    /// Gets the failed folders which need recreate with sanitized file path.
    /// </summary>
    /// <param name="userConfiguration">The configuration.</param>
    /// <returns>List of internal document required folder creation.</returns>
    List<InternalDocument> GetFailedTruncateFolder(UserConfiguration userConfiguration);
}
