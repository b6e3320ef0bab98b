namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// User object sharing information about a Office 365 Outlook group, Onedrive or Teams object including the users it is shared with and any sharing links.
    /// </summary>
    public class ObjectSharingInformationUser
    {
        /// <summary>
        /// Email starts null and IsExternalUser starts false, so a user whose flag was never set
        /// reads as internal.
        /// </summary>
        private string email;
        private bool isExternalUser;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ObjectSharingInformationUser() { }

        /// <summary>
        /// Email address of the user with membership to the Office 365 Outlook group, Onedrive or Teams resource.
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// True - External user.
        /// </summary>
        public bool IsExternalUser
        {
            get { return isExternalUser; }
            set { isExternalUser = value; }
        }
    }
}
