/*
 * Wraps the list of project configuration groups for scheduled migration.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ProjectConfigurationForScheduledMigrationResponse
{
    public List<ProjectConfigurationForScheduledMigration> ProjectConfigurations { get; set; } = [];
}
