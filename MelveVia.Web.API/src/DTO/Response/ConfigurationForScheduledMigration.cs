/*
 * Identifies a configuration by name and id for scheduling a migration.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ConfigurationForScheduledMigration
{
    public string Name { get; set; } = default!;
    public Guid Id { get; set; }
}
