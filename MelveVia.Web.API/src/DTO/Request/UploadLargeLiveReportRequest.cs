/*
 * Carries the input for uploading a large live report: a configuration, an optional migration
 * item, and whether the report covers failed items.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UploadLargeLiveReportRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public string? MigrationItemId { get; set; }
    public bool FailureItemsReport { get; set; }
}


public class UploadLargeLiveReportRequestValidator
    : AbstractValidator<UploadLargeLiveReportRequest>
{
    public UploadLargeLiveReportRequestValidator()
    {
        // NotEmpty rejects the default Guid, so a request that omits the configuration id fails
        // with the invalid-configuration message.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage(SystemResources.ConfigurationId_Invalid);
    }
}
