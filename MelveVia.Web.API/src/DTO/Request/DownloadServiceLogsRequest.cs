/*
 * Asks for the logs of one service on a named machine, and the validator requires a defined log
 * type and a name that is not blank.
 */
using MelveVia.Grpc.Common.Models.Enums;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadServiceLogsRequest
{
    public LogType Type { get; set; }
    public string MachineName { get; set; } = string.Empty;
}

public class DownloadServiceLogsRequestValidator
    : AbstractValidator<DownloadServiceLogsRequest>
{
    public DownloadServiceLogsRequestValidator()
    {
        // IsInEnum fails for any numeric LogType value that matches no declared member.
        RuleFor(x => x.Type)
            .IsInEnum().WithMessage("Invalid Log type");
        RuleFor(x => x.MachineName)
            .NotEmpty().WithMessage("MachineName is required.");
    }
}
