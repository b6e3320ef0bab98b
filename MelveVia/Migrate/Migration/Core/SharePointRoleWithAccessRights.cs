namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Represents a SharePoint Role with Access rights for a SharePoint Site.
    /// </summary>
    public class SharePointRoleWithAccessRights
    {
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the role name.
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// Gets or sets the access rights.
        /// </summary>
        public string AccessRights { get; set; }
    }
}
