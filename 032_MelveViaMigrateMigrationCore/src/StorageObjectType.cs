namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The kind of data held in storage. None is 0 and marks an unset type, so real types begin at
    /// 1.
    /// </summary>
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
        GoogleChatAttachments
    }
}
