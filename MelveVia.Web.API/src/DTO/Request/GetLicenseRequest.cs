/*
 * Carries the configuration whose license is requested and validates that a configuration id was
 * supplied.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request;
using FluentValidation;

public class GetLicenseRequest
{
    /// <summary>
    /// Authorization is mapped by configuration here rather than by project; the default Guid fails
    /// validation.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class GetLicenseRequestValidator : AbstractValidator<GetLicenseRequest>
{
    public GetLicenseRequestValidator()
    {
        RuleFor(req => req.ConfigurationId)
            .NotEmpty()
            .WithMessage("ConfigurationId is required");
    }
}
