/*
 * Default settings for secondary services, with a range check on the per-service process limit.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DefaultSecondaryServiceSettingsRequest
{
	public bool ValidateSslCerts { get; set; }

	public uint MaxMigrationProcessesPerService { get; set; }
}

public class DefaultSecondaryServiceSettingsRequestValidator : AbstractValidator<DefaultSecondaryServiceSettingsRequest>
{
	public DefaultSecondaryServiceSettingsRequestValidator()
	{
		// The type is uint, so negatives cannot occur; 0 and 501 fail with V_79, while 1 and 500
		// pass.
		RuleFor((DefaultSecondaryServiceSettingsRequest o) => o.MaxMigrationProcessesPerService).InclusiveBetween(1u, 500u).WithMessage("V_79");
	}
}
