/*
 * Carries only a configuration id, marked with the ConfigurationId authorization map, and its
 * validator rejects Guid.Empty, the value an unset Guid holds.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class IsOtherRunningRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class IsOtherRunningRequestValidator : AbstractValidator<IsOtherRunningRequest>
{
    public IsOtherRunningRequestValidator()
    {
        RuleFor(e => e.ConfigurationId).NotEmpty()
            .WithMessage("Configuration Id is required.");
    }
}
