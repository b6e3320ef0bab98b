using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Body for creating a migration batch between two connections inside one project.
/// </summary>
public class CreateConnectionBatchRequest
{
	[AuthorizationMap(ParameterMap.ProjectId)]
	public Guid ProjectId { get; set; }

	public string BatchName { get; set; }

	public int DestinationConnectionId { get; set; }

	public MigrationItemsBatchType MigrationItemsBatchType { get; set; }

	public int SourceConnectionId { get; set; }

	public MigrationPhase? MigrationPhase { get; set; }
}

public class CreateConnectionBatchRequestValidator : AbstractValidator<CreateConnectionBatchRequest>
{
	public CreateConnectionBatchRequestValidator()
	{
		// Guid.Empty fails NotEmpty, so a default-initialised ProjectId is rejected before the
		// authorization mapping sees it.
		RuleFor((CreateConnectionBatchRequest o) => o.ProjectId).NotEmpty().WithMessage("V_100");
		RuleFor((CreateConnectionBatchRequest o) => o.BatchName).NotEmpty().WithMessage("V_101");
		RuleFor((CreateConnectionBatchRequest o) => o.DestinationConnectionId).GreaterThan(0).WithMessage("V_92");
		RuleFor((CreateConnectionBatchRequest o) => o.MigrationItemsBatchType).IsInEnum()
			.WithMessage("V_37");
		// The phase is optional; the enum check runs only when a value is supplied, so null
		// passes.
		RuleFor((CreateConnectionBatchRequest o) => o.MigrationPhase).IsInEnum()
			.When((CreateConnectionBatchRequest o) => o.MigrationPhase.HasValue)
			.WithMessage("V_38");
		RuleFor((CreateConnectionBatchRequest o) => o.SourceConnectionId).GreaterThan(0).WithMessage("V_87");
	}
}
