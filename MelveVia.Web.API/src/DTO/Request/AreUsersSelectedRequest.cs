/*
 * Asks whether users are selected for a configuration and scan type. The validator requires a
 * non-empty configuration and a defined scan type.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class AreUsersSelectedRequest
{
	[AuthorizationMap(ParameterMap.ConfigurationId)]
	public Guid ConfigurationId { get; set; }

	public EnvironmentScanType ScanType { get; set; }
}

public class AreUsersSelectedRequestValidator : AbstractValidator<AreUsersSelectedRequest>
{
	public AreUsersSelectedRequestValidator()
	{
		RuleFor(x => x.ConfigurationId)
			.NotEmpty()
			.WithMessage(Validation.IdRequired);

		// IsInEnum rejects numbers that match no EnvironmentScanType member. For example, a cast
		// value outside the defined set fails with InvalidValue.
		RuleFor(x => x.ScanType)
			.IsInEnum()
			.WithMessage(Validation.InvalidValue);
	}
}
