/*
 * Defines the request naming the project to get domain statistics for, with a validator that
 * rejects a missing project id.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class GetDomainStatisticsRequest
{
    /// <summary>
    /// Non-nullable, so an omitted value binds as the default Guid, which the NotEmpty rule
    /// rejects.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
    
}
public class GetDomainStatisticsRequestValidator : AbstractValidator<GetDomainStatisticsRequest>
{
    public GetDomainStatisticsRequestValidator()
    {
        
        RuleFor(req => req.ProjectId)
            .NotEmpty()
            .WithMessage("ProjectId is required");
    }
}
