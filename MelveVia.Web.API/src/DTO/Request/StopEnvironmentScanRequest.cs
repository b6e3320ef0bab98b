/*
 * Holds the configuration ID for stopping an environment scan, tagged with AuthorizationMap. Its
 * validator fails when ConfigurationId is Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StopEnvironmentScanRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class StopEnvironmentScanRequestValidator : AbstractValidator<StopEnvironmentScanRequest>
{
    public StopEnvironmentScanRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
