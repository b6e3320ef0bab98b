/*
 * Exposes one read-only boolean, MaasMigration, for code that branches on this mode.
 */
namespace MelveVia.Migrate.Common.DI.MaaS;

public interface IMigrationMode
{
    bool MaasMigration { get; }
}
