/*
 * Exports a OneDrive document library through a migration API export service and fills in
 * exporter-specific fields on each exported item. ProcessLibrary asks the CSOM layer for the site,
 * list and list URL, wraps them in an export configuration and hands it to the export service.
 * ResolveExporterSpecific runs once per item. It attaches the list detail and loads the cached
 * library record once per instance. It then decides whether the item's permissions differ from its
 * library and parent, loads ACLs by scope id, and hashes the item against a normalized parent id.
 * Last, it swaps numeric author ids for emails from the service's user map.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using NLog;
using System.Linq;
using IOneDriveServiceReader = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveServiceReader;

internal sealed class OneDriveExporter4 : OneDriveExporterBase, IOneDriveExporter
{
	private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Migrate");

	private readonly IOneDriveCsom _oneDriveCsom;
	private readonly IMigrationApiExportService _migrationApiExportService;
	/// <summary>
	/// Loaded on the first ResolveExporterSpecific call and reused for every later item handled by
	/// this instance.
	/// </summary>
	private MigrationApiExportDocumentLibrary _documentLibrary;

	public OneDriveExporter4(IOneDriveServiceReader oneDriveServiceReader, IOneDriveCsom oneDriveCsom, IMigrationApiExportService migrationApiExportService, IImportMonitor importMonitor, IUserStatistics userStatistics, Configuration configuration, UserConfiguration userConfiguration, IExportBatchManager exportBatchManager, IFailedItemManager failedItemManager, IGraphService graphService, string identifier = null) : base(oneDriveServiceReader, userStatistics, importMonitor, configuration, userConfiguration, exportBatchManager, failedItemManager, graphService, identifier)
	{
		ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
		ThrowIf.Argument.IsNull(migrationApiExportService, nameof(migrationApiExportService));

		_oneDriveCsom = oneDriveCsom;
		_migrationApiExportService = migrationApiExportService;
	}

	public override void ProcessDocumentMetadata(string xmlString)
	{
		Logger.Warn("Processing document metadata");

	}

	public override void ProcessLibrary()
	{
		// Only SiteUrl, ListId and ListUrl of the returned configuration are carried into the
		// export configuration.
		var config = _oneDriveCsom.GetMigrationApiConfiguration(_oneDriveServiceReader.Config.AuthenticateUrl, _listDetail.Name, 0);
		var exportConfiguration = new MigrationApiExportConfiguration(config.SiteUrl, config.ListId, config.ListUrl);

		ProcessExport(exportConfiguration);
	}


	public override void ResolveExporterSpecific(InternalSharePointItem item)
	{
		if (item == null)
		{
			return;
		}

		item.LibraryIdTitle = _listDetail;

		// Blanking the authors here also makes the int.TryParse checks below fail, so the user map
		// is never dereferenced while it is null.
		if (_migrationApiExportService?.UsersGroupsMap == null)
		{
			item.CreatedBy = string.Empty;
			item.LastModifiedBy = string.Empty;
		}

		if (_documentLibrary == null)
		{
			// The library record comes from the object cache keyed by the type name and is stored
			// as JSON.
			var library = new InternalObjectCache(_configuration, _userId) { UserId = _userId };
			library.Load(nameof(MigrationApiExportDocumentLibrary));
			_documentLibrary = Newtonsoft.Json.JsonConvert.DeserializeObject<MigrationApiExportDocumentLibrary>(library.Value);
		}


		// An item whose scope differs from the library's counts as having unique permissions,
		// unless its parent is found and shares that scope; a missing parent leaves it marked
		// unique.
		var permissionsException = _documentLibrary.ScopeId != item.ScopeId;

		if (permissionsException)
		{
			var parentItem = ListItemCsomHelper.GetInternalSharePointItemByUniqueId(_configuration, _userId, item.ParentId);

			if (parentItem != null)
			{
				permissionsException = parentItem.ScopeId != item.ScopeId;
			}
		}

		var dbItemPermissions = new InternalSharePointItemPermissions(_configuration, _userId);
		// ACLs and role assignments are set only when stored permissions exist for the scope id;
		// otherwise the item's existing values stay.
		if (dbItemPermissions.Load(item.ScopeId))
		{
			item.AclItems = dbItemPermissions.AclItems ??
				new System.Collections.Generic.List<AclItem>(0);

			if (!permissionsException)
			{
				// Walks backward so RemoveAt does not shift entries not yet visited; sharing-link
				// entries are dropped only for items that inherit permissions.
				for (var i = item.AclItems.Count - 1; i >= 0; i--)
				{
					if (item.AclItems[i].IsSharingLinkPermission)
					{
						item.AclItems.RemoveAt(i);
					}
				}
			}

			item.HasUniqueRoleAssignments = permissionsException;
			item.SharePointRoleAssignment = dbItemPermissions.SharePointRoleAssignments;
		}

		var parentId = string.Empty;

		// Items under "Root" and items at folder depth 1 both hash against the library's root
		// folder id, and deeper items use their own parent id; upper-casing keeps case out of the
		// hash, e.g. parent "ab12" at depth 2 becomes "AB12".
		if ("Root".Equals(item.ParentId, System.StringComparison.OrdinalIgnoreCase))
		{
			parentId = _documentLibrary.RootFolderId?.ToUpper();
		}
		else if (item.FolderDepth == 1)
		{
			parentId = _documentLibrary.RootFolderId?.ToUpper();
		}
		else
		{
			parentId = item.ParentId?.ToUpper();
		}

		item.Hash = OneDriveExtensions.GetHash(item, parentId);

		// A numeric author is treated as a user id and replaced by the matching email, or empty if
		// no user has that id; non-numeric values are left as they are.
		if (int.TryParse(item.CreatedBy, out var author))
		{
			var email = _migrationApiExportService.UsersGroupsMap.UserCollection.FirstOrDefault(w => w.Id == author)?.Email;
			item.CreatedBy = email ?? string.Empty;
		}


		if (int.TryParse(item.LastModifiedBy, out var modifiedBy))
		{
			var email = _migrationApiExportService.UsersGroupsMap.UserCollection.FirstOrDefault(w => w.Id == modifiedBy)?.Email;
			item.LastModifiedBy = email ?? string.Empty;
		}
	}

	private void ProcessExport(IMigrationExportConfiguration migrationExportConfiguration)
	{
		_migrationApiExportService.Process(migrationExportConfiguration);
	}
}
