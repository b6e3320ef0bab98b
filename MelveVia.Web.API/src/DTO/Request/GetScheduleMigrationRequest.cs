/*
 * Binds a schedule-migration lookup from ConfigurationId in the route and ProjectId in the query
 * string. Both are tagged for authorization mapping, and the request is rejected if either is
 * Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetScheduleMigrationRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [FromRoute]
    public Guid ConfigurationId { get; set; }

    [AuthorizationMap(ParameterMap.ProjectId)]
    [FromQuery]
    public Guid ProjectId { get; set; }
}

public class GetScheduleMigrationRequestValidator : AbstractValidator<GetScheduleMigrationRequest>
{
    public GetScheduleMigrationRequestValidator()
    {
        // Each rule reports on its own, so a request missing both ids yields two errors.
        RuleFor(request => request.ConfigurationId).NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
        RuleFor(request => request.ProjectId).NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
    }
}
