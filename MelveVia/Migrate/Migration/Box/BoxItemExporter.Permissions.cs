using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Box.Models.Request;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box;

/// <summary>
/// The sharing half of the item exporter: the document's access list, and the folder analysis
/// for a Google destination.
/// </summary>
public partial class BoxItemExporter
{
	/// <summary>
	/// One entry per accepted collaboration: the collaborator's login (a group's name) with the
	/// access its role gives. The owner is not listed; the document carries the owner itself.
	/// </summary>
	private List<AclItem> BuildAclList(BoxCollection<BoxCollaboration> collaborations, BoxItem item)
	{
		var acl = new List<AclItem>();
		if (collaborations?.Entries == null || _configuration.BoxDocumentSharingType == DocumentEmailSharingType.None)
		{
			return acl;
		}

		foreach (var collaboration in collaborations.Entries.Where(c => c.Status == BoxCollaborationStatus.Accepted && c.AccessibleBy != null))
		{
			var user = collaboration.AccessibleBy.Login ?? collaboration.AccessibleBy.Name;
			if (string.IsNullOrEmpty(user) || (item.OwnedBy?.Login != null && item.OwnedBy.Login.Equals(user, System.StringComparison.OrdinalIgnoreCase)))
			{
				continue;
			}

			acl.Add(new AclItem
			{
				User = user,
				UserDisplayName = collaboration.AccessibleBy.Name,
				Role = BoxCollaborationRoles.GetAclRole(collaboration.Role),
			});
		}

		return acl;
	}

	/// <summary>
	/// Keeps the folder's collaborators for its children to compare against; a folder shared
	/// beyond its parent is exported with its inherited permissions disabled, and is kept apart
	/// from the cache's clean-up.
	/// </summary>
	private void AnalyzeFolderPermissions(BoxFolder folder, BoxCollection<BoxCollaboration> collaborations)
	{
		if (folder is null)
		{
			return;
		}

		var result = _permissionCache.AnalyzeFolderOnDemand(folder, collaborations);
		_permissionCache.StoreFolderSummary(folder.Id, collaborations);
		if (!result.RequiresTransformation)
		{
			return;
		}

		Logger.Debug("Folder {FolderId}/{FolderName} requires permission transformation - {Reason}", folder.Id, folder.Name, result.Reason);
		_document.InheritedPermissionsDisabled = true;
		_permissionCache.MarkExportedWithInheritedPermissionsDisabled(folder.Id);
	}
}
