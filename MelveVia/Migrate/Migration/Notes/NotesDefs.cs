/*
 * Holds only string constants; each value is an item or form name as stored in the Notes
 * documents, so changing one makes lookups by it find nothing.
 */
namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Forms and item names of the Domino directory's person documents and of the resource
    /// database's room documents.
    /// </summary>
    public static class NotesDefs
    {
        public const string FieldForm = "Form";
        public const string FormPerson = "Person";
        public const string ResourceTypeRoom = "Resource";

        /// <summary>
        /// The mail location and the archive location each come as a server item and a file item.
        /// </summary>
        public const string PersonFieldMailServer = "MailServer";
        public const string PersonFieldFirstName = "FirstName";
        public const string PersonFieldLastName = "LastName";
        public const string PersonFieldMailFile = "MailFile";
        public const string PersonFieldFullName = "FullName";
        public const string PersonFieldEmail = "InternetAddress";
        public const string PersonFieldArchiveServer = "ArchiveServer";
        public const string PersonFieldArchiveFile = "ArchiveFile";

        /// <summary>
        /// The room full-path item has the same name, FullName, as the person full-name item.
        /// </summary>
        public const string RoomFieldFirstName = "ResourceName";
        public const string RoomFieldFirstName2 = "Site";
        public const string RoomFieldLastName = "Category";
        public const string RoomFieldFullPath = "FullName";
    }
}
