using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core.Models;

namespace MelveVia.Migrate.Migration.Box.Export
{
	/// <summary>
	/// The on-demand analysis: an item is compared with the collaborators of the folders above it
	/// (the summaries stored for its parent and every other folder on its path, and the root). On a
	/// Google destination an item inherits its folder's sharing, so an item shared with someone its
	/// folders are not shared with, or with a higher role, needs its sharing transformed.
	/// </summary>
	public partial class BoxPermissionCache
	{
		public TransformationAnalysis AnalyzeFolderOnDemand(BoxFolder folder, BoxCollection<BoxCollaboration> collaborations)
		{
			return Analyze(folder, collaborations, false);
		}

		public TransformationAnalysis AnalyzeFileOnDemand(BoxFile file, BoxCollection<BoxCollaboration> collaborations)
		{
			return Analyze(file, collaborations, true);
		}

		private TransformationAnalysis Analyze(BoxItem item, BoxCollection<BoxCollaboration> collaborations, bool isFile)
		{
			var parentId = item?.Parent?.Id ?? BoxApiConstants.ROOT_FOLDER;
			var folderIds = new List<string> { BoxApiConstants.ROOT_FOLDER, parentId };
			if (item?.PathCollection?.Entries != null)
			{
				folderIds.AddRange(item.PathCollection.Entries.Select(folder => folder.Id));
			}

			var inherited = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
			var found = false;
			foreach (var folderId in folderIds.Where(id => !string.IsNullOrEmpty(id)).Distinct())
			{
				var summary = GetFolderSummary(folderId);
				if (summary == null)
				{
					continue;
				}

				found = true;
				foreach (var email in summary.CollaboratorEmails)
				{
					summary.CollaboratorRoles.TryGetValue(email, out var rank);
					if (!inherited.TryGetValue(email, out var existing) || rank > existing)
					{
						inherited[email] = rank;
					}
				}
			}

			var analysis = new TransformationAnalysis { ParentUniqueId = parentId };
			if (!found)
			{
				analysis.Reason = isFile ? "No parent folder permissions to compare" : "No parent folder permissions to compare for folder";
				return analysis;
			}

			foreach (var collaborator in ExtractCollaboratorRoles(collaborations))
			{
				if (!inherited.TryGetValue(collaborator.Key, out var inheritedRank) || collaborator.Value > inheritedRank)
				{
					analysis.AddedMembers.Add(collaborator.Key);
					analysis.AddedMemberRoles[collaborator.Key] = collaborator.Value;
				}
			}

			analysis.RequiresTransformation = analysis.AddedMembers.Count > 0;
			analysis.Reason = analysis.RequiresTransformation
				? $"{analysis.AddedMembers.Count} collaborators beyond the parent folder's sharing on this {(isFile ? "file" : "folder")}"
				: string.Empty;
			return analysis;
		}
	}
}
