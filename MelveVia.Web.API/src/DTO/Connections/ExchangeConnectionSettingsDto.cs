/*
 * Carries the settings of an on-premises Exchange connection and checks them with
 * FluentValidation. The validator's default rules need the admin user name, domain name and test
 * user name to be non-empty, and the Exchange version, authentication method and credential method
 * to be defined enum values. The admin password is checked only when the caller asks for the
 * "Required" rule set.
 */
using FluentValidation;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a connection to an on-premises Exchange server.
/// </summary>
public class ExchangeConnectionSettingsDto : IConnectionSettingsDto
{
    public required ExchangeVersion SelectedExchangeVersion { get; set; }

    public string? AutoDiscoveryServiceUrl { get; set; }

    public string? DirectExchangeEwsUrl { get; set; }

    public required string AdminUsername { get; set; }

    [WriteOnlySecret]
    public required string AdminPassword { get; set; }

    public required string DomainName { get; set; }

    public required string TestUsername { get; set; }

    public required ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }

    public required ExchangeCredentialMethod CredentialMethod { get; set; }

    public bool UseWorkstationCredentials { get; set; }
}

/// <summary>
/// Validator for the <see cref="ExchangeConnectionSettingsDto"/> class; the admin password is
/// required in the "Required" rule set only, as in the hosted Exchange settings.
/// </summary>
public class ExchangeConnectionSettingsDtoValidator : AbstractValidator<ExchangeConnectionSettingsDto>
{
    public ExchangeConnectionSettingsDtoValidator()
    {
        // A rule inside a named rule set runs only when that set is requested, so plain validation
        // skips the password check. Validating with the "Required" set runs only the rules inside
        // it unless the default rules are requested as well.
        RuleSet("Required", () =>
        {
            RuleFor(x => x.AdminPassword).NotEmpty().WithMessage("Admin Password is required.");
        });
        RuleFor(x => x.AdminUsername).NotEmpty().WithMessage("Admin Username is required.");
        RuleFor(x => x.DomainName).NotEmpty().WithMessage("Domain Name is required.");
        RuleFor(x => x.TestUsername).NotEmpty().WithMessage("Test Username is required.");
        // IsInEnum fails for a number that names no member of the enum, such as an undefined
        // integer cast to ExchangeVersion.
        RuleFor(x => x.SelectedExchangeVersion).IsInEnum().WithMessage("Exchange Version is required.");
        RuleFor(x => x.AuthenticationMethod).IsInEnum().WithMessage("Authentication Method is required.");
        RuleFor(x => x.CredentialMethod).IsInEnum().WithMessage("Credential Method is required.");
    }
}
