/*
 * Carries the project whose domain volume cap is requested, and validates that a project id was
 * actually supplied.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class GetDomainVolumeCapRequest
{
    /// <summary>
    /// An absent value arrives as the default Guid, which NotEmpty rejects with the message below.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class GetDomainVolumeCapRequestValidator : AbstractValidator<GetDomainVolumeCapRequest>
{
    public GetDomainVolumeCapRequestValidator()
    {
        RuleFor(req => req.ProjectId)
            .NotEmpty()
            .WithMessage("ProjectId is required");
    }
}
