/*
 * Validates hosted Exchange connection settings with FluentValidation. Every rule except the admin
 * password check runs on plain validation; the password is checked only in the "Required" rule
 * set.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class HostedMicrosoftExchangeSettingsDtoValidator : AbstractValidator<HostedMicrosoftExchangeSettingsDto>
{
    public HostedMicrosoftExchangeSettingsDtoValidator()
    {
        RuleSet("Required", () =>
        {
            RuleFor(x => x.AdminPassword).NotEmpty().WithMessage("Admin Password is required.");
        });
        RuleFor(x => x.AdminUsername).NotEmpty().WithMessage("Admin Username is required.");
        RuleFor(x => x.DomainName).NotEmpty().WithMessage("Domain Name is required.");
        RuleFor(x => x.TestUsername).NotEmpty().WithMessage("Test Username is required.");
        RuleFor(x => x.TestPassword).NotEmpty().WithMessage("Test Password is required.");
        RuleFor(x => x.ExchangeUrl).NotEmpty().WithMessage("Exchange URL is required.");
        // NotEmpty on an enum fails for its default (zero) value, so the version must be non-zero
        // as well as defined.
        RuleFor(x => x.ExchangeVersion).NotEmpty().WithMessage("Exchange Version is required.");
        RuleFor(x => x.ExchangeVersion).IsInEnum().WithMessage("Exchange Version is required.");
        RuleFor(x => x.AuthenticationMethod).IsInEnum().WithMessage("Authentication Method is required.");
        RuleFor(x => x.CredentialMethod).IsInEnum().WithMessage("Credential Method is required.");
        RuleFor(x => x.SelectedProvider).NotNull().WithMessage("Selected Provider is required.");
        RuleFor(x => x.SelectedPlatform).NotNull().WithMessage("Selected Platform is required.");
        RuleFor(x => x.ExchangeUrl).Matches("^https?://.+").WithMessage("Exchange URL must be a valid HTTP/HTTPS URL.");
        RuleFor(x => x.DomainName).Matches("^[a-zA-Z0-9.-]+$").WithMessage("Domain Name must contain only letters, numbers, and dots.");
        // The empty alternative lets an empty string pass, as does null. A value with an http or
        // https scheme passes, and so does a loopback host with an optional port and path, such as
        // "localhost:8080/ews". "example.org" without a scheme fails.
        RuleFor(x => x.DirectExchangeEwsUrl).Matches("^(|https?://.+|localhost(:\\d+)?(/.*)?|127\\.0\\.0\\.1(:\\d+)?(/.*)?|\\[::1](:\\d+)?(/.*)?)$").WithMessage("Direct Exchange EWS URL must be empty or a valid HTTP/HTTPS URL, or a localhost/127.0.0.1 loopback address.");
    }
}
