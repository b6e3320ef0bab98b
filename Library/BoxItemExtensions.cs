/*
 * Builds a SHA1 fingerprint of a Box item from its name, description, modification time, parent
 * and path, so a change in any of these gives a different hash. For items whose type matches one
 * resolved value, the collaborations passed in also feed the fingerprint through
 * BuildCollaborationKey.
 */
using MelveVia.Migrate.Migration.Box.Models.Request;
using System.Text;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Models;

internal static class BoxItemExtensions
{
    public static string ComputeHash(this BoxItem item, BoxCollection<BoxCollaboration> collaborations)
    {
        var builder = new StringBuilder();
        // A null item hashes the empty string, so every null item yields the same value.
        if (item != null)
        {
            builder.Append(item.Name);
            builder.Append(item.Description);
            // A missing modification time adds 0, the same text as a zero tick count.
            builder.Append(item.ModifiedAt?.Ticks ?? 0);
            builder.Append(item.Parent != null ? item.Parent.Id : StringResolver.Resolve(-1142970220));
            // Path ids are sorted before joining, so the hash does not depend on entry order, and
            // null ids count as empty.
            builder.Append(item.PathCollection.Entries == null
                ? string.Empty
                : string.Concat(item.PathCollection.Entries.Select(entity => entity.Id ?? string.Empty).OrderBy(entry => entry)));
            if (item.Type.ToString() == StringResolver.Resolve(-1142969791))
            {
                builder.Append(BuildCollaborationKey(item, collaborations));
            }
        }
        return StringUtil.SHA1(builder.ToString());
    }
    public static string BuildCollaborationKey(BoxItem item, BoxCollection<BoxCollaboration> collaborations)
    {
        var builder = new StringBuilder();
        if (collaborations?.Entries != null)
        {
            foreach (var entry in collaborations.Entries)
            {
                // Entries with the skipped status add nothing. An entry with no AccessibleBy adds
                // only its role.
                if (StringResolver.Resolve(-1142967971).Equals(entry.Status)) continue;
                builder.Append(BoxCollaborationRoles.GetAclRole(entry.Role));
                if (entry.AccessibleBy == null) continue;
                builder.Append(entry.AccessibleBy.Type);
                // For one accessor type the name identifies the collaborator; for every other type
                // the login does.
                builder.Append(StringResolver.Resolve(-1142967997).Equals(entry.AccessibleBy.Type) ? entry.AccessibleBy.Name : entry.AccessibleBy.Login);
            }
        }
        return builder.ToString();
    }
}
