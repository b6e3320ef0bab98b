/*
 * Groups the configurations for scheduled migration under one project's name and identifier.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ProjectConfigurationForScheduledMigration
{
    public string Name { get; set; }
    public Guid Id { get; set; }
    public List<ConfigurationForScheduledMigration> Configurations { get; set; } = [];
}
