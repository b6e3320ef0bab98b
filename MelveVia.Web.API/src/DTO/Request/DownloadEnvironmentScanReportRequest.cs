/*
 * Request body for an environment scan report download, keyed by a configuration identifier that
 * the paired validator requires to be something other than Guid.Empty.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadEnvironmentScanReportRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class DownloadEnvironmentScanReportRequestValidator
    : AbstractValidator<DownloadEnvironmentScanReportRequest>
{
    public DownloadEnvironmentScanReportRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("MigrationId is reuired");
    }
}
