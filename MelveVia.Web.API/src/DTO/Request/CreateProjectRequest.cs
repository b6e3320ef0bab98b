/*
 * Request to create a project with a name and optional source and destination connection ids, plus
 * the rules that check them.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreateProjectRequest
{
	/// <summary>
	/// Defaults to an empty string, so an omitted name fails the NotEmpty rule with V_61.
	/// </summary>
	public string Name { get; set; } = string.Empty;


	public int? SourceConnectionId { get; set; }

	public int? DestinationConnectionId { get; set; }
}

public class CreateProjectRequestValidator : AbstractValidator<CreateProjectRequest>
{
	public CreateProjectRequestValidator()
	{
		RuleFor((CreateProjectRequest o) => o.Name).NotEmpty().WithMessage("V_61");
		// Comparison rules pass a null value, so the ids stay optional; 0 fails with V_70 and 1
		// passes.
		RuleFor((CreateProjectRequest o) => o.SourceConnectionId).GreaterThanOrEqualTo(1).WithMessage("V_70");
		RuleFor((CreateProjectRequest o) => o.DestinationConnectionId).GreaterThanOrEqualTo(1).WithMessage("V_70");
	}
}
