/*
 * Requires all three reset-password fields to be non-empty. FluentValidation's NotEmpty also
 * rejects null and whitespace-only strings, and each field reports its own message.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ResetPasswordRequestValidator : AbstractValidator<ResetPasswordRequest>
{
    public ResetPasswordRequestValidator()
    {
        RuleFor(r => r.UserName)
            .NotEmpty()
            .WithMessage("Username is required.");

        RuleFor(r => r.NewPassword)
            .NotEmpty()
            .WithMessage("New password is required.");

        RuleFor(r => r.CurrentPassword)
            .NotEmpty()
            .WithMessage("Current password is required.");
    }
}
