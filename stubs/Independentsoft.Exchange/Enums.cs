// Stand-in for the enumerations of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves. Only the members that this product's code names are here; the
// numeric order of DayOfWeek and Month follows the casts the callers make from System.DayOfWeek
// (Sunday = 0) and from a month number less one (January = 0).
namespace Independentsoft.Exchange
{
    public enum StandardFolder
    {
        MailboxRoot, MsgFolderRoot, IpmSubTree, Inbox, Drafts, SentItems, DeletedItems, Outbox, Junk, JunkEmail,
        Calendar, Contacts, Tasks, Notes, Archive, RecoverableItemsRoot, RecoverableItemsDeletions,
        ArchiveRoot, ArchiveMailboxRoot, ArchiveInbox, ArchiveRecoverableItemsRoot, PublicFoldersRoot,
        RootPublicMemoryImages, Directory
    }

    public enum BodyType { Text, Html, HTML = Html }
    public enum BusyStatus { Free, Tentative, Busy, OutOfOffice, WorkingElsewhere }
    public enum ResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }
    public enum MapiPropertyType { String, StringArray, Integer, Long, Boolean, SystemTime, Binary, BinaryArray }
    public enum FolderQueryTraversal { Shallow, Deep }
    public enum ItemQueryTraversal { Shallow }
    public enum DeleteType { HardDelete }
    public enum SendMeetingInvitations { DoNotSendToAllAttendees }
    public enum SendMeetingOption { }
    public enum ConflictResolution { }
    public enum MessageDisposition { }
    public enum ResolveNamesSearchScope { ActiveDirectory, ActiveDirectoryContacts }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum FlagStatus { NotFlagged, Flagged, Complete }
    public enum MessageFlag { Read, Unsent, Resend }
    public enum Month { January, February, March, April, May, June, July, August, September, October, November, December }
    public enum DayOfWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }
    public enum DayOfWeekIndex { First, Second, Third, Fourth, Last }
    public enum RequestServerVersion { Exchange2007, Exchange2007_SP1, Exchange2010, Exchange2010_SP2, Exchange2013_SP1, Exchange2016 }
    public enum ResponseCode { NoError, ErrorItemNotFound }
    public enum UserConfigurationProperty { XmlData }
    public enum UserConfigurationDictionaryObjectType { String }
    public enum PermissionAction { None, Owned, All }
    public enum CalendarPermissionReadAccess { None, TimeOnly, TimeAndSubjectAndLocation, FullDetails, FreeBusyTimeOnly, FreeBusyTimeAndSubjectAndLocation }
    public enum CalendarPermissionLevel { Custom }
    public enum MailboxType { Mailbox, Contact }
    public enum ShapeType { IdOnly, AllProperties }
    public enum IndexBasePoint { Beginning }
    public enum InstanceType { Single, Occurrence }
    public enum FileAsMapping { LastCommaFirst }
    public enum RecurrenceType { }
    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }
    public enum Priority { Low, Normal, High }
    public enum NoteColor { Blue, Green, Pink, Yellow, White }
    public enum FlaggedForAction { Any, Call, DoNotForward, FollowUp, FYI, Forward, NoResponseNecessary, Read, Reply, ReplyToAll, Review }

    /// <summary>
    /// The named-property sets. A PropertyName made from a name alone belongs to the public string set.
    /// </summary>
    public enum StandardPropertySet { PublicStrings, Address, Appointment, CalendarAssistant, Common, InternetHeaders, Log, Meeting, Messaging, Note, Task }
}
