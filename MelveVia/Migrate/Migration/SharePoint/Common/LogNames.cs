namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// Logger names shared by the SharePoint classes.
    /// </summary>
    public static class LogNames
    {
        public const string Log = "SharePoint";
    }
}
