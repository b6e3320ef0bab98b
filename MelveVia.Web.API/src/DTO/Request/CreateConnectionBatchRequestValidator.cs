/*
 * Validates a request to create a connection batch; each failure carries a short message code
 * instead of text.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreateConnectionBatchRequestValidator : AbstractValidator<CreateConnectionBatchRequest>
{
	public CreateConnectionBatchRequestValidator()
	{
		RuleFor((CreateConnectionBatchRequest o) => o.ProjectId).NotEmpty().WithMessage("V_100");
		RuleFor((CreateConnectionBatchRequest o) => o.BatchName).NotEmpty().WithMessage("V_101");
		// Both connection ids must be positive, so an unset id of 0 fails.
		RuleFor((CreateConnectionBatchRequest o) => o.DestinationConnectionId).GreaterThan(0).WithMessage("V_92");
		RuleFor((CreateConnectionBatchRequest o) => o.MigrationItemsBatchType).IsInEnum()
			.WithMessage("V_37");
		// The phase is optional: a null value skips this rule.
		RuleFor((CreateConnectionBatchRequest o) => o.MigrationPhase).IsInEnum()
			.When((CreateConnectionBatchRequest o) => o.MigrationPhase.HasValue)
			.WithMessage("V_38");
		RuleFor((CreateConnectionBatchRequest o) => o.SourceConnectionId).GreaterThan(0).WithMessage("V_87");
	}
}
