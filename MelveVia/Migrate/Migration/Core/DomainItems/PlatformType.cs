/*
 * Names two platform roles: Source is 0, Destination is 10.
 */
namespace MelveVia.Migrate.Migration.Core.DomainItems
{
    public enum PlatformType
    {
        Source = 0,
        Destination = 10
    }
}
