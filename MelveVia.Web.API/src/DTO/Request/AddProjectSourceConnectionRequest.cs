/*
 * Request that links a source connection to a project, with a validator that requires both values.
 * ProjectId carries an authorization mapping so the project can be matched to a permission check.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class AddProjectSourceConnectionRequest
{
	[AuthorizationMap(ParameterMap.ProjectId)]
	public Guid ProjectId { get; set; }

	public int? SourceConnectionId { get; set; }
}

public class AddProjectSourceConnectionRequestValidator : AbstractValidator<AddProjectSourceConnectionRequest>
{
	public AddProjectSourceConnectionRequestValidator()
	{
		RuleFor(x => x.ProjectId)
			.NotEmpty()
			.WithMessage(Validation.ProjectRequired);
		
		// SourceConnectionId is nullable, so a missing value arrives as null and NotNull rejects
		// it; an explicit 0 is not null and passes this rule.
		RuleFor(x => x.SourceConnectionId)
			.NotNull()
			.WithMessage(Validation.IdRequired);
	}
}
