/*
 * Identifies a report file by configuration and path for download, and the validator checks only
 * that the configuration identifier is not Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadReportByPathRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// No rule covers ReportPath, so null or empty paths pass validation.
    /// </summary>
    public string? ReportPath { get; set; }
}

public class DownloadReportByPathRequestValidator
    : AbstractValidator<DownloadReportByPathRequest>
{
    public DownloadReportByPathRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("MigrationId is reuired");
    }
}
