namespace MelveVia.Migrate.Migration.Dropbox.API.V2
{
    /// <summary>
    /// The access tags of the API's member listings.
    /// </summary>
    public static class DropboxConstants
    {
        public const string AccessLoopup_Owner = "owner";
        public const string AccessLoopup_Editor = "editor";
        public const string AccessLoopup_Viewer = "viewer";
    }
}
