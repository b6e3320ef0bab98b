using Microsoft.Graph;

namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    /// <summary>
    /// Prepares destination folders for documents, optionally creating them through the import
    /// library.
    /// </summary>
    public interface IDestinationFolderProcessor
    {
        /// <summary>
        /// Process the folder path for the data store.
        /// </summary>
        /// <param name="streamType">The stream type the folder is being created for.</param>
        /// <param name="importFoldersOnCreation">If true, will create the folders using the import library.</param>
        void ProcessFolderPath(DocumentLocationType streamType, bool importFoldersOnCreation);
        /// <summary>
        /// Process the folder path for the data store.
        /// </summary>
        /// <param name="streamType">The stream type the folder is being created for.</param>
        /// <param name="listDetail">The detail object of the list the folder is being created for.</param>
        /// <param name="importFoldersOnCreation">If true, will create the folders using the import library.</param>
        void ProcessFolderPath(DocumentLocationType streamType, SharePointDocumentLibrary listDetail, bool importFoldersOnCreation);
        /// <summary>
        /// Assigns the document's parent folder from the folders prepared by ProcessFolderPath.
        /// </summary>
        void SetParentFolder(InternalDocument internalDocument);
        /// <summary>
        /// When set to true, export of the documents-path folder is skipped.
        /// </summary>
        void SetSkipDocumentsPathFolderExport(bool skipDocumentsPathFolderExport);
    }
}
