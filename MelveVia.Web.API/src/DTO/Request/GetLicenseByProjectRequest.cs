/*
 * Carries the project whose license is requested, with a validator that rejects a request whose
 * project id is empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using System;

namespace MelveVia.Web.API.DTO.Request;

public class GetLicenseByProjectRequest
{
    /// <summary>
    /// Non-nullable, so a missing value becomes the default Guid and fails the NotEmpty rule.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class GetLicenseByProjectRequestValidator : AbstractValidator<GetLicenseByProjectRequest>
{
    public GetLicenseByProjectRequestValidator()
    {
        RuleFor(req => req.ProjectId)
            .NotEmpty()
            .WithMessage("ProjectId is required");
    }
}
