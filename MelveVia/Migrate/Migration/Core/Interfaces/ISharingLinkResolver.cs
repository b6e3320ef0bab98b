/*
 * Try-pattern resolution of a sharing URL, returning the result through an out parameter.
 */
namespace MelveVia.Migrate.Migration.Core.Interfaces
{
    public interface ISharingLinkResolver
    {
        bool TryResolve(string sharingUrl, out SharingLinkResolution resolution);
    }
}
