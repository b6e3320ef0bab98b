/*
 * Request that names one project by Guid. Its validator fails with "ProjectId is required." when
 * the value is Guid.Empty, the value an unset Guid keeps.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearMigrationHistoryRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class ClearMigrationHistoryRequestValidator : AbstractValidator<ClearMigrationHistoryRequest>
{
    public ClearMigrationHistoryRequestValidator()
    {
        RuleFor(x => x.ProjectId).NotEmpty().WithMessage("ProjectId is required.");
    }
}
