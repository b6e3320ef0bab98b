/*
 * Carries a destination connection's id, name, platform and domain as a flat data object, with
 * strings starting empty rather than null.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO;

public class DestinationConnectionBatchesOverview
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public MigrationPlatformImport PlatformId { get; set; }

    public string PlatformName { get; set; } = string.Empty;

    public string Domain { get; set; } = string.Empty;
}
