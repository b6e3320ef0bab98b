/*
 * Marks a project connection as the source or the destination side.
 */
namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum PlatformProjectConnectionType
    {
        Source,
        Destination
    }
}
