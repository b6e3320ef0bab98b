/*
 * Kind of stored connection data: a key file or Dropbox PKCE.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum PlatformConnectionDataType
    {
        KeyFile,
        DropboxPKCE
    }
}
