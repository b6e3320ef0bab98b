namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

/// <summary>
/// Values shared by the Teams classes; the logger prefix gives their loggers the names the other
/// O365Group classes use ("MelveVia.Migrate.SharePoint.O365Group.&lt;class&gt;").
/// </summary>
public static class Globals
{
    public const string LOGGER_PREFIX = "MelveVia.Migrate.SharePoint.O365Group.";
}
