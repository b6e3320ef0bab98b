/*
 * Carries a configuration ID for a state request, plus a flag for including tests; the validator
 * only requires a non-empty ConfigurationId.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class StateRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// A request that never sets this flag keeps false.
    /// </summary>
    public bool IncludeTests { get; set; } = false;
}

public class StateRequestValidator : AbstractValidator<StateRequest>
{
    public StateRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
