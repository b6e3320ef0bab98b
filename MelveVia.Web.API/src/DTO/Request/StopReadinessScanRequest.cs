/*
 * Carries the configuration ID for stopping a readiness scan. The validator rejects Guid.Empty,
 * the value this property has when never set.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StopReadinessScanRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class StopReadinessScanRequestValidator : AbstractValidator<StopReadinessScanRequest>
{
    public StopReadinessScanRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
