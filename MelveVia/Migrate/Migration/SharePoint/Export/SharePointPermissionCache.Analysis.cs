using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Models;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Export
{
    /// <summary>
    /// The on-demand analysis of an item against its parent folder's stored summary. An item with
    /// unique permissions that leaves out members of its parent, or gives them a lower role,
    /// narrows the sharing: on a destination where items inherit their folder's sharing, it needs
    /// limited access.
    /// </summary>
    public partial class SharePointPermissionCache
    {
        /// <inheritdoc />
        public TransformationAnalysis AnalyzeFolderOnDemand(InternalSharePointItem currentItem)
        {
            var analysis = new TransformationAnalysis { ParentUniqueId = currentItem?.ParentId ?? string.Empty };
            if (currentItem == null || string.IsNullOrEmpty(currentItem.ParentId)
                || !itemsCache.TryGetValue(currentItem.ParentId, out var parent))
            {
                analysis.Reason = "No parent folder permissions to compare";
                return analysis;
            }

            if (!currentItem.HasUniqueRoleAssignments)
            {
                return analysis;
            }

            var roles = this.ExtractMemberRoles(currentItem.SharePointRoleAssignment);
            foreach (var member in parent.DirectMemberEmails)
            {
                parent.MemberRoles.TryGetValue(member, out var parentRole);
                if (!roles.TryGetValue(member, out var role))
                {
                    analysis.RemovedMembers.Add(member);
                    analysis.RemovedMemberRoles[member] = parentRole;
                    if (parent.MemberPrincipalTypes.TryGetValue(member, out var principalType))
                    {
                        analysis.RemovedMemberPrincipalTypes[member] = principalType;
                    }
                }
                else if (role < parentRole)
                {
                    analysis.DowngradedRoleMembers.Add(member);
                }
            }

            var narrowed = analysis.RemovedMembers.Count + analysis.DowngradedRoleMembers.Count;
            analysis.RequiresTransformation = narrowed > 0;
            analysis.Reason = analysis.RequiresTransformation
                ? $"{narrowed} members of the parent folder lose access or role on this item"
                : string.Empty;
            _logger.Trace("Permission analysis of {UniqueId} against {ParentId}: {Analysis}", currentItem.UniqueId, currentItem.ParentId, analysis);
            return analysis;
        }
    }
}
