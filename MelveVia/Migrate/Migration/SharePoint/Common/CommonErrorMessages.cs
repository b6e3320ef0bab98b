namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// Error texts the SharePoint import raises.
    /// </summary>
    public static class CommonErrorMessages
    {
        public const string ENABLED_DELTA_DRIVE_WITHOUT_ORPHAN_FOLDER =
            "Delta drive migration needs an orphaned items folder to place items whose parent folder cannot be found.";
    }
}
