/*
 * Carries a customer id, an import domain, a license key and source and destination platform names
 * for creating available hosted platforms; its validator requires every field.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request.External;

public class ExternalCreateAvailableHostedPlatformsRequest
{
    public Guid CustomerId { get; set; }
    public string ImportDomainName { get; set; } = string.Empty;
    public string LicenseKey { get; set; } = string.Empty;
    public string SourcePlatform { get; set; } = string.Empty;
    public string DestinationPlatform { get; set; } = string.Empty;

    public class Validator : AbstractValidator<ExternalCreateAvailableHostedPlatformsRequest>
    {
        public Validator()
        {

            // A Guid.Empty customer id fails, as does any string that is null, empty or only
            // whitespace.
            RuleFor(v => v.CustomerId).NotEmpty();
            RuleFor(v => v.ImportDomainName).NotEmpty();
            RuleFor(v => v.LicenseKey).NotEmpty();
            RuleFor(v => v.SourcePlatform).NotEmpty();
            RuleFor(v => v.DestinationPlatform).NotEmpty();
        }
    }
}
