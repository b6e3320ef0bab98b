/*
 * Declares FluentValidation rules for Zimbra settings: required usernames and server, positive
 * ports, pattern checks on hostnames and usernames, and a password check kept in its own rule set.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class ZimbraConnectionSettingsValidator : AbstractValidator<ZimbraConnectionSettingsDto>
{
    public ZimbraConnectionSettingsValidator()
    {
        RuleFor(c => c.AdminUsername).NotEmpty().WithMessage("AdminUsername is required.");

        // Runs only when the caller requests the "AdminPassword" rule set; a plain Validate call
        // skips it.
        RuleSet("AdminPassword", () =>
        {
            RuleFor(c => c.AdminPassword).NotEmpty().WithMessage("AdminPassword is required.");
        });

        RuleFor(c => c.TestUsername).NotEmpty().WithMessage("TestUsername is required.");
        RuleFor(c => c.ServerAddress).NotEmpty().WithMessage("ServerAddress is required.");

        RuleFor(c => c.RestPort).GreaterThan(0).WithMessage("RestPort must be greater than 0.");
        RuleFor(c => c.SoapPort).GreaterThan(0).WithMessage("SoapPort must be greater than 0.");

        RuleFor(c => c.ServerAddress)
            .Matches(@"^[\w\.-]+\.[a-zA-Z]{2,}$")
            .WithMessage("ServerAddress must be a valid hostname.");

        RuleFor(c => c.AdminUsername)
            .Matches(@"^[\w\.-]+$")
            .WithMessage("AdminUsername must contain only letters, numbers, dots, hyphens, and underscores.");

        RuleFor(c => c.TestUsername)
            .Matches(@"^[\w\.-]+$")
            .WithMessage("TestUsername must contain only letters, numbers, dots, hyphens, and underscores.");

        // DomainName is optional, so the pattern applies only to a non-empty value.
        RuleFor(c => c.DomainName)
            .Matches(@"^[\w\.-]+\.[a-zA-Z]{2,}$")
            .Unless(c => string.IsNullOrEmpty(c.DomainName))
            .WithMessage("DomainName must be a valid domain name (e.g., example.com).");
    }
}
