namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How an appointment shows in the free/busy view.
    /// </summary>
    public enum FreeBusyType
    {
        None,
        Free,
        Tentative,
        Busy,
        OutOfOffice,
        WorkingElsewhere,
        Transparent,
        NoData
    }
}
