/*
 * Identifies an archive within a configuration. Both keys carry authorization mappings, and the
 * validator rejects default values for each.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class ArchiveRequest
{
	[AuthorizationMap(ParameterMap.ConfigurationId)]
	public Guid ConfigurationId { get; set; }

	[AuthorizationMap(ParameterMap.ArchiveId)]
	public int ArchiveId { get; set; }
}

/// <summary>
/// NotEmpty treats Guid.Empty and 0 as missing. For example, ArchiveId 0 fails with IdRequired,
/// while ArchiveId 5 passes.
/// </summary>
public class BaseArchiveRequestValidator : AbstractValidator<ArchiveRequest>
{
	public BaseArchiveRequestValidator()
	{
		RuleFor(x => x.ConfigurationId)
			.NotEmpty()
			.WithMessage(Validation.IdRequired);

		RuleFor(x => x.ArchiveId)
			.NotEmpty()
			.WithMessage(Validation.IdRequired);
	}
}
