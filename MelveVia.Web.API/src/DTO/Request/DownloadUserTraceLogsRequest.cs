/*
 * Requests trace logs for one exported user on a machine within a configuration, together with the
 * parallel migration settings. The validator requires the user, the configuration and the machine,
 * and it also checks that the parallel migration type is a defined enum member.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadUserTraceLogsRequest
{
    public string MachineName { get; set; } = string.Empty;
    public string ExportUserId { get; set; } = string.Empty;
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// This flag does not gate the type check below.
    /// </summary>
    public bool ParallelMigrationMode { get; set; }
    public ParallelMigrationType ParallelMigrationType { get; set; }
}

public class DownloadUserTraceLogsRequestValidator
    : AbstractValidator<DownloadUserTraceLogsRequest>
{
    public DownloadUserTraceLogsRequestValidator()
    {
        RuleFor(x => x.ExportUserId)
            .NotEmpty().WithMessage("ExportUserId is required.");
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("MigrationId is reuired");
        RuleFor(x => x.MachineName)
            .NotEmpty().WithMessage("MachineName is required.");
        // IsInEnum runs even when ParallelMigrationMode is false, so every request must carry a
        // defined ParallelMigrationType, including when the value is left at its default.
        RuleFor(x => x.ParallelMigrationType)
            .IsInEnum()
            .WithMessage("Invalid parallel migration type.");
        RuleFor(x => x.ParallelMigrationMode)
            .NotNull()
            .WithMessage("Parallel migration mode is required.");
    }
}
