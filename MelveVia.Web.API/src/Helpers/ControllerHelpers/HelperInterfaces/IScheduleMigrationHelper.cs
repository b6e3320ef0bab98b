/*
 * Declares scheduling for a migration configuration: reading its schedule together with its
 * project, setting or cancelling the schedule, and listing project configurations for scheduling.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IScheduleMigrationHelper
{
    Task<ScheduleMigrationResponse> GetScheduleMigrationResponse(Guid configurationId, Guid projectId);
    Task ScheduleMigration(ScheduleMigrationRequest request);
    Task CancelScheduledMigration(Guid configurationId);
    ProjectConfigurationForScheduledMigrationResponse GetProjectConfigurationsForScheduleMigration(Guid configurationId);
}
