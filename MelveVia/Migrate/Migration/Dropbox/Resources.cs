namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// The Dropbox part's resource texts. The resource file that held them is not in the
    /// repository, so each member gives its own name.
    /// </summary>
    internal static class Resources
    {
        internal static string MigrateCommon_General_Argument_Cannot_Be_Null__Error => nameof(MigrateCommon_General_Argument_Cannot_Be_Null__Error);
    }
}
