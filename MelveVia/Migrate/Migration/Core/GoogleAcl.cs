namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The ACL (access control) Roles: https://developers.google.com/drive/v3/reference/permissions
    /// </summary>
    public class GoogleAcl
    {
        /// <summary>
        /// The drive acl role commenter.
        /// </summary>
        public const string DriveAclRoleCommenter = "commenter";

        /// <summary>
        /// The drive acl role owner.
        /// </summary>
        public const string DriveAclRoleOwner = "owner";

        /// <summary>
        /// The drive acl role writer.
        /// </summary>
        public const string DriveAclRoleWriter = "writer";

        /// <summary>
        /// The drive acl role reader.
        /// </summary>
        public const string DriveAclRoleReader = "reader";

        /// <summary>
        /// The shared drive ACL role organizer
        /// </summary>
        public const string SharedDriveAclRoleOrganizer = "organizer";

        /// <summary>
        /// The shared drive ACL role file organizer
        /// </summary>
        public const string SharedDriveAclRoleFileOrganizer = "fileOrganizer";
    }
}
