/*
 * Extension helpers for SharePoint migration that check whether a list has a field, normalise path
 * and id strings, and build change-detection hashes. Each GetHash overload joins timestamps (as
 * ticks), permission text from the Acls methods and, in some overloads, a parent id into one
 * string. It then passes that string to StringUtil.SHA1, so a change in any joined part changes
 * the result. Both field checks call ExecuteQuery, so each one makes its own server round trip.
 */
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using Microsoft.SharePoint.Client;
using InternalRoleType = MelveVia.Migrate.Migration.Core.SharePointRoleType;
using RoleType = Microsoft.SharePoint.Client.RoleType;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class OneDriveExtensions
{
    /// <summary>
    /// The parent id of an item at a library's root.
    /// </summary>
    public const string Root = InternalDocument.ROOT_FOLDER;

    /// <summary>
    /// Filters fields on the server by internal name through LoadQuery, so only matching fields
    /// come back, and returns true if at least one does.
    /// </summary>
    public static bool FieldExistsByName(this List list, string fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            throw new ArgumentNullException(nameof(fieldName));
        }

        var exists = list.Context.LoadQuery(list.Fields.Where(field => field.InternalName == fieldName));
        list.Context.ExecuteQuery();
        return exists.FirstOrDefault() != null;
    }

    /// <summary>
    /// Unlike the name check, this loads the whole Fields collection and matches the Id in memory.
    /// </summary>
    public static bool FieldExistsById(this List list, Guid fieldId)
    {
        var id = fieldId;
        var fields = list.Fields;
        list.Context.Load(fields);
        list.Context.ExecuteQuery();
        return fields.Any(f => f.Id == id);
    }

    /// <summary>
    /// Builds a permission string that doesn't depend on input order: assignments are sorted by
    /// login name and their bindings by Id. Bindings of the Limited kind are skipped. Each
    /// remaining binding adds title, email, login name and binding id with no separator. A null
    /// list yields an empty string.
    /// </summary>
    public static string Acls(List<SharePointRoleAssignment> roleAssignments)
    {
        var sb = new StringBuilder();
        if (roleAssignments != null)
        {
            var checkedList = roleAssignments
                .Where(ra => ra != null && ra.Member != null && ra.Member.LoginName != null)
                .OrderBy(ra => ra.Member.LoginName);

            foreach (var ra in checkedList)
            {
                if (ra.RoleDefinitionBindings != null)
                {
                    foreach (var rdb in ra.RoleDefinitionBindings.OrderBy(rol => rol.Id))
                    {
                        if (rdb.RoleTypeKind != InternalRoleType.Limited)
                        {
                            var info = ra.Member;

                            sb.Append(info.Title);
                            sb.Append(info.Email);
                            sb.Append(info.LoginName);
                            sb.Append(rdb.Id);
                        }
                    }
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Works like the public overload but reads the live list's role assignments, skips the Guest
    /// role type instead of Limited, and adds nothing for members that are not User.
    /// </summary>
    private static string Acls(List list)
    {
        if (list == null)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();

        if (list.RoleAssignments == null)
        {
            return sb.ToString();
        }

        var checkedList = from ra in list.RoleAssignments
            where ra != null && ra.Member != null && ra.Member.LoginName != null
            orderby ra.Member.LoginName
            select ra;

        foreach (var ra in checkedList)
        {
            if (ra == null || ra.RoleDefinitionBindings == null)
            {
                continue;
            }

            var roleDefinitions = ra.RoleDefinitionBindings;
            foreach (var rol in from rol in roleDefinitions orderby rol.Id select rol)
            {
                if (rol.RoleTypeKind == RoleType.Guest)
                {
                    continue;
                }

                if (ra.Member is User info)
                {
                    sb.Append(info.Title);
                    sb.Append(info.Email);
                    sb.Append(info.LoginName);
                    sb.Append(rol.Id);
                }
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// A null path gives an empty string rather than "/"; "a/b" becomes "/a/b", and "/a" is
    /// returned unchanged.
    /// </summary>
    public static string EnsureStartsWithSlash(this string path)
    {
        if (path == null)
        {
            return string.Empty;
        }

        if (!path.StartsWith("/"))
        {
            path = "/" + path;
        }

        return path;
    }
    public static string RemoveUserTagFromDocId(this string id)
    {
        ThrowIf.Argument.IsEmpty(id, nameof(id));

        // Cuts from the last underscore onward, so "abc_12_u5" becomes "abc_12"; an id with no
        // underscore is returned unchanged.
        var index = id.LastIndexOf('_');
        if (index != -1)
        {
            id = id.Remove(index);
        }

        return id;
    }

    /// <summary>
    /// Combines the list's last item modification time with its permission text, so either changing
    /// alters the hash.
    /// </summary>
    public static string GetHash(this List list)
    {
        if (list == null)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.Append(Convert.ToDateTime(list.LastItemModifiedDate).Ticks);
        sb.Append(Acls(list));
        return StringUtil.SHA1(sb.ToString());
    }

    /// <summary>
    /// A null item yields an empty string instead of a hash.
    /// </summary>
    public static string GetHash(this InternalSharePointItem item)
    {
        if (item == null)
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        sb.Append(Convert.ToDateTime(item.LastModified).Ticks);
        sb.Append(item.AclItems);
        sb.Append(item.ParentId);
        return StringUtil.SHA1(sb.ToString());
    }

    public static string GetHash(this ListItem item, Configuration configuration, InternalSharePointItem sharePointItem)
    {
        var sb = new StringBuilder();
        // For these three platforms, unique-permission state is read through the File or Folder,
        // and the SMTotalFileStreamSize text is added, but the parent id is not.
        if (configuration.MigrationPlatform == MigrationPlatformExport.HistorySharePoint || configuration.MigrationPlatform == MigrationPlatformExport.Refresh || configuration.MigrationPlatform == MigrationPlatformExport.Life)
        {
            if (item.FileSystemObjectType == FileSystemObjectType.File)
            {
                sb.Append(item.File.ListItemAllFields.HasUniqueRoleAssignments);
            }
            else if (item.FileSystemObjectType == FileSystemObjectType.Folder)
            {
                sb.Append(item.Folder.ListItemAllFields.HasUniqueRoleAssignments);
            }

            // Created is added only when set, so an item without it hashes on the remaining parts
            // alone.
            if (item["Created"] != null)
            {
                var dt = Convert.ToDateTime(item["Created"]);
                sb.Append(dt.Ticks);
            }

            // If the key is absent, Value is null and Append adds nothing.
            var value = item.FieldValuesAsText.FieldValues.FirstOrDefault(kv => kv.Key.Equals("SMTotalFileStreamSize")).Value;
            sb.Append(value);
            sb.Append(Acls(sharePointItem.SharePointRoleAssignment));
        }
        else
        {
            // Other platforms read the flag from the item itself and also add the parent id, so
            // moving an item changes its hash.
            sb.Append(item.HasUniqueRoleAssignments);
            if (item["Created"] != null)
            {
                var dt = Convert.ToDateTime(item["Created"]);
                sb.Append(dt.Ticks);
            }

            sb.Append(Acls(sharePointItem.SharePointRoleAssignment));
            sb.Append(sharePointItem.ParentId);
        }

        return StringUtil.SHA1(sb.ToString());
    }
    public static string GetHash(this InternalSharePointItem item, string parentId)
    {
        var sb = new StringBuilder();
        // The flag and modified time are always added, and the parent id is added with a fixed
        // prefix.
        sb.Append(item.HasUniqueRoleAssignments);
        sb.Append(item.TimeLastModified.Ticks);
        sb.Append($"GROUPID_TITLE{parentId}");
        // Permission text is added only for items with unique permissions, so for inherited items
        // only the flag, time and parent id count.
        if (item.HasUniqueRoleAssignments)
        {
            sb.Append(Acls(item.SharePointRoleAssignment));
        }
        return StringUtil.SHA1(sb.ToString());
    }
}
