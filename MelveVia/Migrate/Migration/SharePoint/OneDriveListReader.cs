/*
 * Reads a user's OneDrive and records one folder entry per document library, all attached to the
 * OneDrive's root document library. Read gets the library information from the CSOM layer and
 * throws if there is none. It then describes the root library and lists the user's image and
 * regular document libraries. For each library it saves a zero-size folder record through the
 * export batch manager.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint
{
	internal sealed class OneDriveListReader : OneDriveReaderBase, Microsoft.Interfaces.IOneDriveServiceReader
	{
		#region Constructor

		public OneDriveListReader(Configuration configuration, UserConfiguration userConfiguration, IOneDriveCsom oneDriveCsom, IImportMonitor importMonitor, IUserStatistics userStatus, IGraphService graphService) : base(configuration, userConfiguration, oneDriveCsom, null, importMonitor, userStatus, graphService)
		{
		}

		#endregion

		#region IOneDriveReader

		public override void Read()
		{
			var oneDriveLibraryInformation = _oneDriveCsom.GetOneDriveLibraryInformation(_configuration.AuthenticateUrl, Email, 0);

			if (oneDriveLibraryInformation == null)
			{
				throw new ApplicationException("Unable to get OneDriveLibraryInformation from Azure Function. Please check Thumbprint");
			}

			// Template "101" with base type 1 marks the root as a standard SharePoint document
			// library.
			var rootDocumentLibrary = new InternalDocumentLibrary
			{
				DocumentLibraryId = oneDriveLibraryInformation.ListId!,
				Title = oneDriveLibraryInformation.ListUrl,
				FullUrl = oneDriveLibraryInformation.SiteUrl,
				Quickname = oneDriveLibraryInformation.ListUrl,
				BaseTemplate = "101",
				BaseType = 1
			};


			_oneDriveCsom.ProcessLists(Email, _configuration.AuthenticateUrl, _tenantId, out var imageDocumentLibraries, out var documentLibraries, out var allLists);

			// If RootFolderId is not a valid Guid, rootFolderId stays Guid.Empty and every saved
			// folder gets that id.
			Guid.TryParse(oneDriveLibraryInformation.RootFolderId, out var rootFolderId);

			// One empty metadata list is shared by every record saved below.
			var metadata = new List<InternalMetadata>();

			// A null collection is skipped, so a user without image libraries still gets the
			// regular ones saved.
			if (imageDocumentLibraries != null)
			{
				foreach (var imageDocumentLibrary in imageDocumentLibraries)
				{
					// Each library becomes a folder under "Root" whose path is a slash plus its
					// title, e.g. "Photos" gives "/Photos".
					var folder = new InternalFolder
					{
						FolderId = rootFolderId,
						ParentId = "Root",
						Filename = imageDocumentLibrary.Title,
						RelativeFilePath = $"/{imageDocumentLibrary.Title}",
						FileSize = 0,
					};

					_exportBatchManager.SaveRecord(rootDocumentLibrary, folder, metadata);
				}
			}

			if (documentLibraries != null)
			{
				foreach (var documentLibrary in documentLibraries)
				{
					var folder = new InternalFolder
					{
						FolderId = rootFolderId,
						ParentId = "Root",
						Filename = documentLibrary.Title,
						RelativeFilePath = $"/{documentLibrary.Title}",
						FileSize = 0,
					};

					_exportBatchManager.SaveRecord(rootDocumentLibrary, folder, metadata);
				}
			}
		}

		#endregion IOneDriveReader
	}
}
