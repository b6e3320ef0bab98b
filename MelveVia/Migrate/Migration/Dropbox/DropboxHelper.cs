/*
 * Converts Dropbox paths and sharing access levels into values the migration core uses. GetParent
 * strips the last path segment. The two scope methods map Dropbox access kinds onto AclItem role
 * constants.
 */
using MelveVia.Migrate.Migration.Core;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
namespace MelveVia.Migrate.Migration.Dropbox
{
    public class DropboxHelper
    {
        /// <summary>The tags of listing entries: a folder, or a file.</summary>
        public const string FOLDER_METADATA = "folder";
        public const string FILE_METADATA = "file";

        public DropboxHelper()
        {
        }

        public static string GetParent(string pathDisplay)
        {
            if (string.IsNullOrEmpty(pathDisplay))
                return "";

            // "/a/b/c.txt" gives "/a/b". "/a" has its slash at index 0 and gives "", as does a
            // path with no slash at all.
            var lastpos = pathDisplay.LastIndexOf('/');
            if (lastpos > -1)
            {
                var res = pathDisplay.Substring(0, lastpos);
                return string.IsNullOrEmpty(res) ? "" : res;
            }
            else
                return "";
        }

        public static string GetScopeFromAccessLevel(AccessLevel accessLevel)
        {
            // The checks run in this order and the first match wins. Viewer, viewer-no-comment,
            // traverse and other all map to read, and a level matching none of them gives null.
            if (accessLevel.IsEditor)
                return AclItem.ACE_ROLE_CAN_WRITE;

            if (accessLevel.IsOwner)
                return AclItem.ACE_ROLE_OWNER;

            if (accessLevel.IsViewer)
                return AclItem.ACE_ROLE_READ;

            if (accessLevel.IsViewerNoComment)
                return AclItem.ACE_ROLE_READ;

            if (accessLevel.IsTraverse)
                return AclItem.ACE_ROLE_READ;

            if (accessLevel.IsOther)
                return AclItem.ACE_ROLE_READ;
            return null;
        }

        public static string GetScopeFromGroupAccessType(GroupAccessType accessType)
        {
            // A missing access type is treated as write, and any type other than owner also falls
            // back to write.
            if (accessType == null)
                return AclItem.ACE_ROLE_CAN_WRITE;

            if (accessType.IsOwner)
                return AclItem.ACE_ROLE_OWNER;
            return AclItem.ACE_ROLE_CAN_WRITE; //default
        }
    }
}
