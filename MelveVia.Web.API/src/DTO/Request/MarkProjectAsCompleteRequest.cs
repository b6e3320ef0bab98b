/*
 * Carries the project id for marking a project complete. The validator rejects Guid.Empty, and the
 * id is mapped for authorization by ProjectId.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion

public class MarkProjectAsCompleteRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class MarkProjectAsCompleteRequestValidator : AbstractValidator<MarkProjectAsCompleteRequest>
{
    public MarkProjectAsCompleteRequestValidator()
    {
        RuleFor(e => e.ProjectId).NotEmpty()
            .WithMessage("Project Id is required.");
    }
}
