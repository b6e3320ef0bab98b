/*
 * Names a source connection to remove from a project. The validator rejects a ProjectId equal to
 * the default Guid, and the AuthorizationMap attribute ties ProjectId to ParameterMap.ProjectId.
 */
using System.ComponentModel.DataAnnotations;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class RemoveProjectSourceConnectionRequest
    {
        [AuthorizationMap(ParameterMap.ProjectId)]
        public Guid ProjectId { get; set; }
        public int SourceConnectionId { get; set; }
    }

    public class RemoveProjectSourceConnectionRequestValidator : AbstractValidator<RemoveProjectSourceConnectionRequest>
    {
        public RemoveProjectSourceConnectionRequestValidator()
        {
            RuleFor(x => x.ProjectId)
                .NotEmpty().WithMessage("The field 'ProjectId' is required.");

            RuleFor(x => x.SourceConnectionId)
                .NotNull().WithMessage("The field 'SourceConnectionId' is required.");
        }
    }
}
