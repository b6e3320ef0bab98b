namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// Kinds of calendar a calendar folder can be; None is listed last, after the three real kinds.
    /// </summary>
    internal enum CalendarType
    {
        MainCalendar,
        SubCalendar,
        ResourceCalendar,
        None,

        // The other spelling that callers use for MainCalendar.
        TypeMain = MainCalendar
    }
}
