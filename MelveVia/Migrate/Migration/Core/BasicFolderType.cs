namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The well-known kind of a mail folder (inbox, sent items, drafts, deleted items, calendar...).
    /// </summary>
    public enum BasicFolderType
    {
        Unknown,
        Default,
        Root,
        InboxMail,
        InboxMailSub,
        SentItems,
        SentItemsSub,
        Drafts,
        Deleted,
        DeletedSub,
        Calendar,
        UserCalendar,
        Contacts,
        GalContact,
        DistributionList,
        Tasks,
        Journal,
        JournalItems,
        NotesItems,
        StickyNotes,
        Stickies,
        Junk,
        Archive,
        ArchiveRoot,
        RecoverableItems,
        Purges,
        PublicFolderRoot,
        MailBox,
        MailItems,
        MailBasic,
        Email,
        Other,
        OtherInbox,
        Shared,
        Seperate,
        User,
        UserFolder,
        Custom,
        Ignored,
        Personal1,
        Personal2,
        SubFolderOfInbox,
        SubFolderOfSentItems,
        SubFolderOfDeletedItems,
        VirtualSharedContactItems,
        VirtualSharedTaskItems,
        VirtualTray,
        Inbox = InboxMail,
        DeletedItems = Deleted,
        DraftItems = Drafts,

        // The Zimbra folder loader's names: a child of the inbox, sent or deleted items, the main
        // calendar, contacts and tasks folders, and the other calendars.
        VirtualSpamItems = InboxMailSub,
        HiddenSentItems = SentItemsSub,
        VirtualTrash = DeletedSub,
        CalendarUserCalendar = Calendar,
        ContactsAddress = Contacts,
        TaskContainer = Tasks,
        VirtualSharedCalendarItems = UserCalendar
    }
}
