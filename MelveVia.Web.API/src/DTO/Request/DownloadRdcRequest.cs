/*
 * Holds the machine name for an Rdc download, and the validator rejects a name that is null, empty
 * or only whitespace.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadRdcRequest
{
    public string MachineName { get; set; } = string.Empty;
}

public class DownloadRdcRequestValidator : AbstractValidator<DownloadRdcRequest>
{
    public DownloadRdcRequestValidator()
    {
        RuleFor(x => x.MachineName)
            .NotEmpty().WithMessage("MachineName is required.");
    }
}
