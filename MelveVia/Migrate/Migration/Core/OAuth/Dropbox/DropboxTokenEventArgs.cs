/*
 * Holds a single settable Dropbox access token string and no other data.
 */
namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox
{
    public class DropboxTokenEventArgs
    {
        public string AccessToken { get; set; }
    }
}
