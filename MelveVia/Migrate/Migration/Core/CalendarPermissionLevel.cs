namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The permission a shared user holds on a calendar.
    /// </summary>
    public enum CalendarPermissionLevel
    {
        None,
        Unknown,
        FreeBusy,
        FreeBusyTimeSubject,
        Reviewer,
        NoneditingAuthor,
        Editor,
        Owner,
        All,
        FreeBusyTime = FreeBusy,
        Edit = Editor,
        CalendarOwner = Owner
    }
}
