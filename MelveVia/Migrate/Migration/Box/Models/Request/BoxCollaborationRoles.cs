/*
 * Lists collaboration role strings and maps an incoming role name onto one of two coarser roles
 * from BoxRoles.
 */
using System;

namespace MelveVia.Migrate.Migration.Box.Models.Request
{
    public static class BoxCollaborationRoles
    {
        public const string Editor = "editor";
        public const string Viewer = "viewer";
        public const string Previewer = "previewer";
        public const string Uploader = "uploader";
        public const string PreviewerUploader = "previewer uploader";
        public const string ViewerUploader = "viewer uploader";

        /// <summary>
        /// The role is matched exactly and case-sensitively against the strings
        /// BoxRequestEnums.ToString gives for BoxCollaborationRole values. Viewer, previewer,
        /// uploader and their combined variants all become BoxRoles.Viewer, while editor and
        /// co-owner become BoxRoles.CoOwner. Any other value throws an ArgumentException that names
        /// it.
        /// </summary>
        public static string GetAclRole(string aclRole)
        {
            if (aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Viewer) ||
               aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Previewer) ||
               aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Uploader) ||
               aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.ViewerUploader) ||
               aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.PreviewerUploader))
                return BoxRoles.Viewer;
            else if (aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.Editor) ||
                     aclRole == BoxRequestEnums.ToString(BoxCollaborationRole.CoOwner))
                return BoxRoles.CoOwner;
            else
                throw new ArgumentException("Role in box not supported yet: " + aclRole, nameof(aclRole));

        }
    }
}
