/*
 * Carries a machine name for a service action; the validator rejects a null, empty or
 * whitespace-only MachineName.
 */
namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class ServiceActionRequest
{
    public string MachineName { get; set; } = string.Empty;
}

public class ServiceActionRequestValidator : AbstractValidator<ServiceActionRequest>
{
    public ServiceActionRequestValidator()
    {
        RuleFor(e => e.MachineName)
            .NotEmpty().WithMessage("endpoint is required.");
    }
}
