/*
 * Reads the configuration Guid from the route for column-visibility preferences and validates it;
 * a route value that binds to the default Guid fails with "Invalid configuration id".
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetColumnsVisibilityPreferenceRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [FromRoute]
    public Guid ConfigurationId { get; set; }
}

public class GetColumnsVisibilityPreferenceRequestValidator : AbstractValidator<GetColumnsVisibilityPreferenceRequest>
{
    public GetColumnsVisibilityPreferenceRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");

    }
}
