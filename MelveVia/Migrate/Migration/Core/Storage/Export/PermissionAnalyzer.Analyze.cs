using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.Models;

namespace MelveVia.Migrate.Migration.Core.Storage.Export
{
    // The analysis the document exporters ask for.
    public partial class PermissionAnalyzer
    {
        /// <summary>
        /// Compares an item's permissions with those cached for its parent folder. An item that
        /// would inherit its parent's permissions cannot have fewer: when a member of the parent is
        /// missing from the item (removed) or holds a lower role there (downgraded), the item
        /// RequiresTransformation (a folder stops inheriting, a file is wrapped in a folder of its
        /// own). Members only the item has are listed as added and need no transformation; owner
        /// roles are left out on both sides. A parent that was never cached (no ACLs, or not yet
        /// seen) asks for nothing. A folder is cached after its analysis, for its children.
        /// </summary>
        public TransformationAnalysis AnalyzeItem(InternalDocument item, string parentId)
        {
            var analysis = new TransformationAnalysis { ParentUniqueId = parentId ?? string.Empty };
            if (item == null)
            {
                return analysis;
            }

            try
            {
                ExportFolderPermissionSummary parent = null;
                if (!string.IsNullOrEmpty(parentId))
                {
                    lock (_cacheLock)
                    {
                        _folderCache.TryGetValue(parentId, out parent);
                    }
                }

                if (parent?.MemberRoles == null || parent.MemberRoles.Count == 0)
                {
                    return analysis;
                }

                Dictionary<string, string> itemRoles = BuildRoleMapping(item.AclList);
                foreach (KeyValuePair<string, string> member in parent.MemberRoles)
                {
                    if (!itemRoles.TryGetValue(member.Key, out string itemRole))
                    {
                        analysis.RemovedMembers.Add(member.Key);
                        analysis.RemovedMemberRoles[member.Key] = GetRolePrivilegeLevel(member.Value);
                    }
                    else if (IsRoleMoreRestrictive(member.Value, itemRole))
                    {
                        analysis.DowngradedRoleMembers.Add(member.Key);
                    }
                }

                foreach (KeyValuePair<string, string> member in itemRoles.Where(m => !parent.MemberRoles.ContainsKey(m.Key)))
                {
                    analysis.AddedMembers.Add(member.Key);
                    analysis.AddedMemberRoles[member.Key] = GetRolePrivilegeLevel(member.Value);
                }

                analysis.RequiresTransformation = analysis.RemovedMembers.Count > 0 || analysis.DowngradedRoleMembers.Count > 0;
                if (analysis.RequiresTransformation)
                {
                    analysis.Reason = $"{analysis.RemovedMembers.Count} member(s) of the parent removed, {analysis.DowngradedRoleMembers.Count} downgraded";
                }

                return analysis;
            }
            finally
            {
                CacheFolder(item);
            }
        }
    }
}
