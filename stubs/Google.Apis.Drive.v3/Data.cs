// Stands in for the namespace of the Drive API v3 client's data classes (package Google.Apis.Drive.v3), which no
// registry serves. 032's ICloudStorageService names it in a using and calls nothing from it, so it holds no public
// type: this internal marker only makes the namespace exist.
namespace Google.Apis.Drive.v3.Data;

internal static class NamespaceMarker
{
}
