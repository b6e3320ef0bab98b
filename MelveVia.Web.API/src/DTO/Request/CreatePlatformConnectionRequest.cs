/*
 * Generic request for creating a platform connection, parameterised by its settings type. The
 * validator checks the name and connection type itself and hands the settings object to a
 * validator supplied by the caller.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Connections;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreatePlatformConnectionRequest<TConnectionSettings> where TConnectionSettings : IConnectionSettingsDto
{
	public required string Name { get; set; }

	public required PlatformConnectionType ConnectionType { get; set; }

	public required TConnectionSettings Settings { get; set; }
}

public class CreatePlatformConnectionRequestValidator<TConnectionSettings> : AbstractValidator<CreatePlatformConnectionRequest<TConnectionSettings>> where TConnectionSettings : IConnectionSettingsDto
{
	/// <summary>
	/// Protected, so each concrete settings type needs a subclass that passes in its own settings
	/// validator.
	/// </summary>
	protected CreatePlatformConnectionRequestValidator(IValidator<TConnectionSettings> settingsValidator)
	{
		RuleFor((CreatePlatformConnectionRequest<TConnectionSettings> o) => o.Name).NotEmpty().WithMessage("V_85");
		// IsInEnum rejects integer values that are not defined members of PlatformConnectionType.
		RuleFor((CreatePlatformConnectionRequest<TConnectionSettings> o) => o.ConnectionType).IsInEnum()
			.WithMessage("V_33");
		// Failures from the settings validator are reported under the Settings property path.
		RuleFor((CreatePlatformConnectionRequest<TConnectionSettings> o) => o.Settings).SetValidator(settingsValidator);
	}
}
