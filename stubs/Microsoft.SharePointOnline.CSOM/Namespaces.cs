// Stands in for namespaces of the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves. 014's OneDriveCsomService names them in usings and calls nothing in them, so they hold no public
// type: these internal markers only make the namespaces exist.
namespace Microsoft.SharePoint.Client.Taxonomy
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.DocumentSet
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.Search.Query
{
    internal static class NamespaceMarker
    {
    }
}
