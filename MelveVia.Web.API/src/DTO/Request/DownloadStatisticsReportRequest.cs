/*
 * Request for a statistics report keyed by project, and the validator fails when ProjectId is
 * Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadStatisticsReportRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class DownloadStatisticsReportRequestValidator
    : AbstractValidator<DownloadStatisticsReportRequest>
{
    public DownloadStatisticsReportRequestValidator()
    {
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage("ProjectId is reuired");
    }
}
