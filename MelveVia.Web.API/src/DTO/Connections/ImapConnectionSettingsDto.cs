/*
 * Holds IMAP connection settings and validates them with FluentValidation. The test password rule
 * sits in the rule set "Required", so it runs only when a caller names that rule set. The other
 * rules are outside any rule set and run by default.
 */
using FluentValidation;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

public class ImapConnectionSettingsDto : IConnectionSettingsDto
{
    public required string ServerAddress { get; set; }
    public required int ServerPort { get; set; }
    public required bool StartTls { get; set; }
    public required string TestUsername { get; set; }
    [WriteOnlySecret]
    public required string TestPassword { get; set; }
}

public class ImapConnectionSettingsValidator : AbstractValidator<ImapConnectionSettingsDto>
{
    public ImapConnectionSettingsValidator()
    {
        RuleFor(x => x.ServerAddress)
            .NotEmpty().WithMessage("Server Address is required.");

        // Zero and negative ports fail, and any positive int passes.
        RuleFor(x => x.ServerPort)
            .GreaterThan(0).WithMessage("Server Port must be a positive number.");

        RuleFor(x => x.TestUsername)
            .NotEmpty().WithMessage("Test Username is required.");

        RuleSet("Required", () =>
        {
            RuleFor(x => x.TestPassword)
                .NotEmpty().WithMessage("Test Password is required.");
        });

        // This is a second rule on the same property, so both rules report. An empty address fails
        // NotEmpty and also this pattern, because + needs at least one character. For example,
        // "imap-1.host.net" passes and "host:993" fails.
        RuleFor(x => x.ServerAddress)
            .Matches("^[a-zA-Z0-9.-]+$").WithMessage("Server Address must contain only letters, numbers, and dots.");

        // Only letters, digits, @, dots, underscores, plus signs and hyphens are allowed.
        RuleFor(x => x.TestUsername)
            .Matches("^[a-zA-Z0-9@._+-]+$").WithMessage("Test Username must be a valid email or simple username.");
    }
}
