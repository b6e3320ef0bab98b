/*
 * Login credentials with a validator that requires both fields. NotEmpty rejects null, empty and
 * whitespace-only strings.
 */
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class AuthRequest
{
	public string UserEmail { get; set; } = string.Empty;

	public string Password { get; set; } = string.Empty;
}

public class AuthRequestValidator : AbstractValidator<AuthRequest>
{
	public AuthRequestValidator()
	{
		// Only presence is checked here; the email format is not validated.
		RuleFor(x => x.UserEmail)
			.NotEmpty()
			.WithMessage(Validation.RequiredEmailAddress);

		RuleFor(x => x.Password)
			.NotEmpty()
			.WithMessage(Validation.RequiredPassword);
	}
}
