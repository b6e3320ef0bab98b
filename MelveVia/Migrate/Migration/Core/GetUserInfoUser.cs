namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// User object returned by GetUserInfo method.
    /// </summary>
    public class GetUserInfoUser
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets Sid.
        /// </summary>
        public string Sid { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Login Name.
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// Gets or sets Email.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets Notes.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsSiteAdmin.
        /// </summary>
        public bool IsSiteAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is Domain Group.
        /// </summary>
        public bool IsDomainGroup { get; set; }
    }
}
