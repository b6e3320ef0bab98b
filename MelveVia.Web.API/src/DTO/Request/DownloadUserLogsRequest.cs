/*
 * Asks for logs of a given type from one machine for one configuration, and the validator checks
 * all three fields independently and reports each failure with its own message.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadUserLogsRequest
{
    public LogType Type { get; set; }
    public string MachineName { get; set; } = string.Empty;
    /// <summary>
    /// ConfigurationId is the only field here mapped with AuthorizationMap. The log type and
    /// machine name are not mapped.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class DownloadUserLogsRequestValidator
    : AbstractValidator<DownloadUserLogsRequest>
{
    public DownloadUserLogsRequestValidator()
    {
        RuleFor(x => x.Type)
            .IsInEnum().WithMessage("Invalid Log type");
        RuleFor(x => x.MachineName)
            .NotEmpty().WithMessage("MachineName is required.");
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("MigrationId is reuired");
    }
}
