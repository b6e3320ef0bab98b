/*
 * Carries the project to look up an incomplete project for, and validates that the project id is
 * not empty.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class GetIncompleteProjectRequest
{
    /// <summary>
    /// An omitted id binds as the default Guid, which the validator below rejects.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}
public class GetIncompleteProjectRequestValidator : AbstractValidator<GetIncompleteProjectRequest>
{
    public GetIncompleteProjectRequestValidator()
    {
        RuleFor(req => req.ProjectId)
            .NotEmpty()
            .WithMessage("ProjectId is required");
    }
}
