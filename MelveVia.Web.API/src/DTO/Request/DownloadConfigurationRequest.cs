/*
 * Request to download a configuration; the validator checks only that a configuration id is given.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadConfigurationRequest
{
	[AuthorizationMap(ParameterMap.ConfigurationId)]
	public Guid ConfigurationId { get; set; }

	/// <summary>
	/// No rule checks this flag; when it is omitted, it is false.
	/// </summary>
	public bool WithUsers { get; set; }
}

public class DownloadConfigurationRequestValidator : AbstractValidator<DownloadConfigurationRequest>
{
	public DownloadConfigurationRequestValidator()
	{
		// Rejects the default Guid with V_103.
		RuleFor((DownloadConfigurationRequest o) => o.ConfigurationId).NotEmpty().WithMessage("V_103");
	}
}
