/*
 * Checks Scalix connection settings with FluentValidation. Five fields must be non-empty, and two
 * of them must also match a pattern. Each rule reports its own message, so one bad request can
 * return several errors.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class ScalixConnectionSettingsDtoValidator : AbstractValidator<ScalixConnectionSettingsDto>
{
    public ScalixConnectionSettingsDtoValidator()
    {
        RuleFor(c => c.ServerAddress)
            .NotEmpty()
            .WithMessage("serverAddress is required.");

        RuleFor(c => c.ServerNames)
            .NotEmpty()
            .WithMessage("serverNames is required.");

        RuleFor(c => c.AdminUsername)
            .NotEmpty()
            .WithMessage("adminUsername is required.");

        RuleFor(c => c.AdminPassword)
            .NotEmpty()
            .WithMessage("adminPassword is required.");

        RuleFor(c => c.TestUsername)
            .NotEmpty()
            .WithMessage("testUsername is required for settings update");

        // Example: "host:443/path" passes; "host:123456" fails, since a port allows at most five
        // digits and ':' is not allowed in the host part. A null address is left to the NotEmpty
        // rule above, because FluentValidation's Matches does not fail on null.
        RuleFor(c => c.ServerAddress)
            .Matches(@"^(https?://)?[A-Za-z0-9._~%+-]+(:[0-9]{1,5})?(/[A-Za-z0-9._~%+-]*)*$")
            .WithMessage("Server address must be a valid URL or request tenant name.");

        // Example: "a.b@corp" passes; "a@corp." fails, because each dot after the '@' must be
        // followed by at least one letter, digit or hyphen.
        RuleFor(c => c.TestUsername)
            .Matches(@"^[A-Za-z0-9._~%+-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*$")
            .WithMessage("TestUsername must be a valid NoUsernamesPair@Domain address.");
    }
}
