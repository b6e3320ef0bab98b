/*
 * Rejects a readiness-scan start request unless its ConfigurationId is non-empty, reporting a
 * fixed error message.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StartReadinessScanRequestValidator : AbstractValidator<StartReadinessScanRequest>
{
    public StartReadinessScanRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
