/*
 * Rejects Oracle Communications connection settings that lack a field or have a malformed address
 * or username, and gives each failure its own message.
 */
using FluentValidation;
using ObbeNo.DataAccess.Validation;

namespace MelveVia.Web.API.DTO.Connections;

public class OracleCommunicationsSettingsValidator : AbstractValidator<OracleCommunicationsSettingsDto>
{
    public OracleCommunicationsSettingsValidator()
    {
        RuleFor(x => x.ServerAddress).NotEmpty().WithMessage("Address is required");
        // Only a lower bound is checked, so 0 or -1 fails while any positive value such as 99999
        // passes.
        RuleFor(x => x.ServerPort).GreaterThan(0).WithMessage("Port is required");
        RuleFor(x => x.AdminUsername).NotEmpty().WithMessage("Admin username is required");
        RuleFor(x => x.AdminPassword).NotEmpty().WithMessage("Admin password is required");
        RuleFor(x => x.TestUsername).NotEmpty().WithMessage("Test username is required");
        RuleFor(x => x.TestPassword).NotEmpty().WithMessage("Test password is required");
        RuleFor(x => x.StartTls).NotNull().WithMessage("StartTls option is required");
        RuleFor(x => x.AuthenticationType).IsInEnum().WithMessage("Invalid authentication type");

        // The pattern checks are declared as rules separate from the presence checks above, and
        // the admin and test usernames share one pattern.
        RuleFor(x => x.ServerAddress).Matches(PlatformForm.HostOrIpv4AddressRegex)
            .WithMessage("Invalid address pattern");
        RuleFor(x => x.AdminUsername).Matches(PlatformForm.AdminOrTestUsernamePattern)
            .WithMessage("Invalid admin username pattern");
        RuleFor(x => x.TestUsername).Matches(PlatformForm.AdminOrTestUsernamePattern)
            .WithMessage("Invalid test username pattern");
    }
}
