namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// What a Notes database is opened for. Opening it for mail, the default, also reads the
    /// owner's unread marks.
    /// </summary>
    public enum ExportMode
    {
        Mail,
        Contact,
        Group,
        Calendar,
        Task
    }
}
