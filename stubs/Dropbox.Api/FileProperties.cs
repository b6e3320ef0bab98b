// Stand-in for the Dropbox.Api package (not served): DropboxSdkService imports this namespace and calls nothing in
// it; the namespace needs one public type to exist.
namespace Dropbox.Api.FileProperties;

/// <summary>Marks the namespace; nothing in it is called.</summary>
public static class FilePropertiesRoutes
{
}
