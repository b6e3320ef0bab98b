/*
 * Carries the project identifier, and an optional user identifier, for a domain statistics report
 * download, with a validator that checks the project.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadDomainStatisticsReportRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
    /// <summary>
    /// No rule covers UserId, so a null or empty value passes validation.
    /// </summary>
    public string? UserId { get; set; }
}

public class DownloadDomainStatisticsReportRequestValidator
    : AbstractValidator<DownloadDomainStatisticsReportRequest>
{
    public DownloadDomainStatisticsReportRequestValidator()
    {
        // NotEmpty on a Guid fails only for Guid.Empty, which is the value ProjectId keeps when it
        // is never set.
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage("ProjectId is required.");
    }
}
