/*
 * Identifies the configuration whose license should be refreshed, and its validator rejects the
 * default Guid as missing.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RefreshLicenseRequest
{
    [MelveVia.Web.API.Attributes.AuthorizationMap(MelveVia.Web.API.Attributes.ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class RefreshLicenseRequestValidator : AbstractValidator<RefreshLicenseRequest>
{
    public RefreshLicenseRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");
    }
}
