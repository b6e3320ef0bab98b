namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// The content endpoint that large files are downloaded from in chunks.
    /// </summary>
    public static class ResourceNames
    {
        private const string DownloadEndpoint = "https://content.dropboxapi.com/2/files/download";

        public static string GetName()
        {
            return DownloadEndpoint;
        }
    }
}
