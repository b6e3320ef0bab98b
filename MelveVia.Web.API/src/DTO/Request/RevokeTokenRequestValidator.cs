/*
 * Requires the token to be present; NotEmpty fails for null, empty or whitespace-only strings.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class RevokeTokenRequestValidator : AbstractValidator<RevokeTokenRequest>
{
    public RevokeTokenRequestValidator()
    {
        RuleFor(r => r.Token)
            .NotEmpty()
            .WithMessage("Refresh token is required.");
    }
}
