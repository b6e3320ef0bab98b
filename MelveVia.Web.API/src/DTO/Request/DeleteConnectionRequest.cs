/*
 * Request naming the connection to delete; its id is tagged for authorization mapping.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DeleteConnectionRequest
{
	[AuthorizationMap(ParameterMap.ConnectionId)]
	public int ConnectionId { get; set; }
}

public class DeleteConnectionRequestValidator : AbstractValidator<DeleteConnectionRequest>
{
	public DeleteConnectionRequestValidator()
	{
		// On an int, NotEmpty rejects only 0; negative ids pass this rule.
		RuleFor((DeleteConnectionRequest o) => o.ConnectionId).NotEmpty().WithMessage("V_86");
	}
}
