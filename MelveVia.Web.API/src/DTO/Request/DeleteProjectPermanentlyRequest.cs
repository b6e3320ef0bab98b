/*
 * Request for the permanent deletion of a project, with its ProjectId tagged for authorization
 * mapping.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DeleteProjectPermanentlyRequest
{
	[AuthorizationMap(ParameterMap.ProjectId)]
	public Guid ProjectId { get; set; }
}

public class DeleteProjectPermanentlyValidator : AbstractValidator<DeleteProjectPermanentlyRequest>
{
	public DeleteProjectPermanentlyValidator()
	{
		// An omitted ProjectId binds to the default Guid, which NotEmpty rejects with V_100.
		RuleFor((DeleteProjectPermanentlyRequest o) => o.ProjectId).NotEmpty().WithMessage("V_100");
	}
}
