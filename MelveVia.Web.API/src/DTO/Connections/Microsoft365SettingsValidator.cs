/*
 * Declares FluentValidation rules for Microsoft 365 connection settings, generic over any type
 * implementing IMicrosoft365SettingsDto so one rule set serves several DTOs. Admin user, domain,
 * test user and enum fields are always checked, and conditional blocks switch on the plan and on
 * which client ids are supplied. IMAP plans need an autodiscovery or a direct EWS URL, while other
 * plans must leave both blank. The client secret check sits in a named "Options" rule set, so it
 * runs only when a caller asks for that rule set.
 */
using FluentValidation;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

public class Microsoft365SettingsValidator<TMicrosoft365Settings>
    : AbstractValidator<TMicrosoft365Settings>
    where TMicrosoft365Settings : IMicrosoft365SettingsDto
{
    public Microsoft365SettingsValidator()
    {
        RuleFor(settings => settings.AdminUsername).NotEmpty().WithMessage("Username is required.");
        RuleFor(settings => settings.DomainName).NotEmpty().WithMessage("Your organization's domain is required.");
        RuleFor(settings => settings.TestUsername).NotEmpty().WithMessage("A user account is required for auto-discovery of Exchange Online resources.");
        RuleFor(settings => settings.Plan).IsInEnum()
            .WithMessage("Exchange migrators must supply a value for migration network bandwidth.");
        RuleFor(settings => settings.CloudDeployment).IsInEnum().WithMessage("Cloud environment / Azure deployment is required.");

        // Application Permissions Client Id
        // Pfx Certificate Path
        When(settings => !string.IsNullOrEmpty(settings.ApplicationPermissionsClientId), () =>
        {
            RuleFor(settings => settings.ApplicationPermissionsClientId).NotEmpty().WithMessage("Application Permissions Client Id is required.");
            RuleFor(settings => settings.PfxCertificatePath).NotEmpty().WithMessage("Pfx Certificate Path is required.");
            RuleFor(settings => settings.ApplicationPermissionsClientId).Matches("CLIENT_ID_PATTERN").WithMessage("Application Permissions Client Id is not valid.")
                .When(settings => !string.IsNullOrEmpty(settings.ApplicationPermissionsClientId));
        });

        // For IMAP either URL is enough, but if both are empty both errors are reported; any URL
        // that is supplied is also format-checked.
        When(settings => settings.Plan == O365Plan.IMAP, () =>
        {
            RuleFor(settings => settings.AutodiscoveryServiceUrl).NotEmpty().WithMessage("Email address is required for exchange server autodiscovery.")
                .When(settings => string.IsNullOrEmpty(settings.DirectExchangeEwsUrl));
            RuleFor(settings => settings.DirectExchangeEwsUrl).NotEmpty().WithMessage("EWS Url is required for direct connections.")
                .When(settings => string.IsNullOrEmpty(settings.AutodiscoveryServiceUrl));
            RuleFor(settings => settings.DirectExchangeEwsUrl).Matches("http(?:s?)://.+/EWS/Exchange.asmx").WithMessage(
                    "Must be in the format 'http(s)://your server/EWS/Exchange.asmx' ")
                .When(settings => !string.IsNullOrEmpty(settings.DirectExchangeEwsUrl));
            RuleFor(settings => settings.AutodiscoveryServiceUrl).Matches("http(?:s?)://.+").WithMessage("Must be in the format 'http(s)://your server' ")
                .When(settings => !string.IsNullOrEmpty(settings.AutodiscoveryServiceUrl));
        });

        // Any other plan fails if either URL holds any text, so a client switching away from IMAP
        // must clear both fields.
        When(settings => settings.Plan != O365Plan.IMAP, () =>
        {
            RuleFor(settings => settings.AutodiscoveryServiceUrl).Empty().WithMessage("Microsoft 365 IMAP plans cannot use auto-discovery");
            RuleFor(settings => settings.DirectExchangeEwsUrl).Empty().WithMessage("Microsoft 365 automatic discovery cannot specify an EWS URL");
        });

        // This format check is not in a named rule set, so it runs in a default validation
        // whenever a delegated client id is present.
        When(settings => !string.IsNullOrEmpty(settings.DelegatedPermissionsClientId), () =>
        {
            RuleFor(settings => settings.DelegatedPermissionsClientId).Matches("CLIENT_ID_PATTERN").WithMessage("Client Id is not valid.");
        });

        // Rules in a named rule set run only when the caller names "Options", so a default
        // validation accepts a delegated client id with no secret.
        RuleSet("Options", () =>
        {
            When(settings => !string.IsNullOrEmpty(settings.DelegatedPermissionsClientId), () =>
            {
                RuleFor(settings => settings.DelegatedPermissionsClientSecret).NotEmpty().WithMessage("Client Secret is required");
            });
        });


        // Example: "your-organization.com" passes, "-org.com" fails on the leading hyphen, and
        // "localhost" fails because at least one dot and a final label of two or more letters are
        // required; a null domain is skipped here and reported by the NotEmpty rule above.
        RuleFor(settings => settings.DomainName).Matches(@"^(?!-)[a-zA-Z0-9-]{1,63}(?<!-)(\.[a-zA-Z0-9-]{1,63})*\.[a-zA-Z]{2,}$").WithMessage("Not a valid domain. Example: 'your-organization.com'");
    }
}
