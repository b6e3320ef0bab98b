/*
 * Validates GetScanReportInfoRequest for environment scan reports, requiring a non-empty
 * ConfigurationId.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetEnvironmentScanReportInfoRequestValidator : AbstractValidator<GetScanReportInfoRequest>
{
    public GetEnvironmentScanReportInfoRequestValidator()
    {
        RuleFor(req => req.ConfigurationId)
            .NotEmpty()
            .WithMessage("ConfigurationId is required");
    }
}
