/*
 * Takes the configuration Guid from the route for batch settings and implements ISettingsRequest;
 * validation fails when the route value binds to the default Guid.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetBatchConfigSettingsRequest : ISettingsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [FromRoute]
    public Guid ConfigurationId { get; set; }

}

public class GetBatchConfigSettingsRequestValidator : AbstractValidator<GetBatchConfigSettingsRequest>
{
    public GetBatchConfigSettingsRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");

    }
}
