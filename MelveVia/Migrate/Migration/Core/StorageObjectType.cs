/*
 * Kinds of stored objects, numbered 0 to 14 in order, followed by singular and other alias names
 * for those same numbers.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum StorageObjectType
    {
        None,
        Users,
        Documents,
        Mail,
        Calendars,
        Appointments,
        Notes,
        Tasks,
        Contacts,
        AddressBooks,
        Groups,
        GroupMembers,
        GoogleChat,
        GoogleSpaces,
        GoogleChatAttachments,

        // Other spellings that callers use for the values above.
        Unknown = None,
        /// <summary>
        /// Each alias shares a number with a member above; for example, Drive and Document both
        /// equal Documents. ToString on such a value may give any of its names.
        /// </summary>
        Mailbox = Mail,
        Document = Documents,
        Drive = Documents,
        Calendar = Calendars,
        Appointment = Appointments,
        Event = Appointments,
        Note = Notes,
        Task = Tasks,
        Contact = Contacts,
        AddressBook = AddressBooks,
        Group = Groups,
        ContactGroups = Groups,
        GroupMember = GroupMembers,
        ContactGroupMembers = GroupMembers,
        Space = GoogleSpaces,
        DirectMessageSpace = GoogleSpaces,
    }
}
