/*
 * Request naming the centralised logging connection to delete, with a rule that the id be
 * positive.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DeleteCentralisedLoggingConnectionRequest
{
	public int ConnectionId { get; set; }
}

public class DeleteCentralisedLoggingConnectionRequestValidator : AbstractValidator<DeleteCentralisedLoggingConnectionRequest>
{
	public DeleteCentralisedLoggingConnectionRequestValidator()
	{
		// Rejects 0, the default when the id is absent, and any negative id.
		RuleFor((DeleteCentralisedLoggingConnectionRequest o) => o.ConnectionId).GreaterThan(0).WithMessage("V_50");
	}
}
