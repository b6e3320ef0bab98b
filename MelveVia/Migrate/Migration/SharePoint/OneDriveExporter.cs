/*
 * Exports the items of a personal file library by handing the service reader one set of arguments:
 * the library, the user, the statistics and two callbacks, ProcessAllFolders as the pre-process
 * step and ProcessOneDriveItem for each item. The two entry points differ only in custom fields.
 * ProcessLibrary passes none, while ProcessDocumentMetadata passes the names of the custom fields
 * loaded from the list's stored metadata. Both read the library from _listDetail, so it must be
 * set before either is called, and ResolveExporterSpecific stamps that same library on each
 * exported item.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using GetAllLibraryItemsArgs = global::MelveVia.Migrate.Migration.Microsoft.Models.Args.GetAllLibraryItemsArgs;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// Feeds personal file library items into the common base processing through the service
    /// reader.
    /// </summary>
    public class OneDriveExporter : OneDriveExporterBase, IOneDriveExporter
    {
        /// <summary>
        /// Only forwards its arguments to the base, which takes them in a different order, with the
        /// destination URL last.
        /// </summary>
        public OneDriveExporter(
            Configuration configuration,
            Microsoft.Interfaces.IOneDriveServiceReader oneDriveServiceReader,
            UserConfiguration userConfiguration,
            IImportMonitor monitor,
            IUserStatistics statistics,
            IExportBatchManager exportBatchManager,
            IFailedItemManager failedItemManager,
            string destinationUrl,
            IGraphService graphService)
                : base(
                  oneDriveServiceReader,
                  statistics,
                  monitor,
                  configuration,
                  userConfiguration,
                  exportBatchManager,
                  failedItemManager,
                  graphService,
                  destinationUrl)
        {
        }

        /// <summary>
        /// Reads files and folders without custom fields. Folders are handled first through
        /// PreProcess, then each item through ProcessOneDriveItem.
        /// </summary>
        public override void ProcessLibrary()
        {
            // CustomFields stays null here, so items are read without any custom field values.
            GetAllLibraryItemsArgs args = new(_configuration, _listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                ProcessItem = ProcessOneDriveItem,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                SharePointDocumentLibrary = _listDetail,
                PreProcess = ProcessAllFolders,
                CustomFields = null
            };

            // The reader drives the whole pass and calls back into this exporter through the
            // delegates set above; nothing is returned.
            _oneDriveServiceReader.ProcessFilesFolders(args);
        }

        /// <summary>
        /// Process document metadata
        /// </summary>
        /// <param name="listId"></param>
        public override void ProcessDocumentMetadata(string listId)
        {
            // A null listId throws before any metadata is loaded.
            ThrowIf.Argument.IsNull(listId, nameof(listId));

            InternalSharePointListMetadata metadataList = new InternalSharePointListMetadata(_configuration, _userId);
            metadataList.Load(listId);

            List<string> customFields = new List<string>();
            // Only the field names are kept, and a name that appears twice is added twice.
            foreach (InternalSharePointListField item in metadataList.CustomFields)
            {
                customFields.Add(item.Name);
            }

            // An empty list of names becomes null, so a list without custom fields is read just as
            // ProcessLibrary reads it.
            GetAllLibraryItemsArgs args = new(_configuration, _listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
            {
                Statistics = _statistics,
                UserId = _userId,
                ProcessItem = ProcessOneDriveItem,
                ListServerRelativeUrl = _listServerRelativeUrl,
                GoogleFolder = GoogleFolder,
                SharePointDocumentLibrary = _listDetail,
                PreProcess = ProcessAllFolders,
                CustomFields = customFields.Any() ? customFields : null
            };

            _oneDriveServiceReader.ProcessFilesFolders(args);
        }

        /// <summary>
        /// Tags each exported item with the library being processed.
        /// </summary>
        public override void ResolveExporterSpecific(InternalSharePointItem internalSharePointItem)
        {
            // Replaces any library already set on the item with the one being processed.
            internalSharePointItem.LibraryIdTitle = _listDetail;
        }
    }
}
