/*
 * Pairs a configuration Guid with an integer archive id, both tagged with AuthorizationMap, and
 * validates that neither is left at its default value.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetArchiveReportInfoRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    [AuthorizationMap(ParameterMap.ArchiveId)]
    public int ArchiveId { get; set; }
}

public class GetArchiveReportInfoRequestValidator : AbstractValidator<GetArchiveReportInfoRequest>
{
    public GetArchiveReportInfoRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("Invalid configuration id");
        // NotEmpty on an int fails only for 0, so a negative id such as -3 passes this rule.
        RuleFor(x => x.ArchiveId).NotEmpty().WithMessage("Invalid archive id");
    }
}
