/*
 * Request for a report at project level, keyed by a project identifier that the validator rejects
 * when it equals Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadProjectLevelReportRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class DownloadProjectLevelReportRequestValidator
    : AbstractValidator<DownloadProjectLevelReportRequest>
{
    public DownloadProjectLevelReportRequestValidator()
    {
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage("MigrationId is reuired");
    }
}
