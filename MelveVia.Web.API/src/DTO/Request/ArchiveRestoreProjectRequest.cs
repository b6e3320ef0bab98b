/*
 * Request naming a single project to archive or restore. Its validator only checks that ProjectId
 * is not Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class ArchiveRestoreProjectRequest
{
	[AuthorizationMap(ParameterMap.ProjectId)]
	public Guid ProjectId { get; set; }
}

/// <summary>
/// A Guid.Empty ProjectId is reported as InvalidProject rather than as a missing ID.
/// </summary>
public class ArchiveProjectRequestValidator : AbstractValidator<ArchiveRestoreProjectRequest>
{
	public ArchiveProjectRequestValidator()
	{
		RuleFor(x => x.ProjectId)
			.NotEmpty()
			.WithMessage(Validation.InvalidProject);
	}
}
