/*
 * Request for creating or updating an admin user. It adds optional password fields to the base
 * admin DTO and nests its validator, which runs the base rules and then the password rules.
 */
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

public class AddUpdateAdminUserRequest : BaseUserAdminDto
{
	public string? Password { get; set; }

	public string? ConfirmPassword { get; set; }

	public class AddUpdateAdminUserValidator : AbstractValidator<AddUpdateAdminUserRequest>
	{
		public AddUpdateAdminUserValidator()
		{
			Include(new BaseUserAdminDtoValidator());

			// Both password rules run only when Password is non-empty, so a request with no
			// password skips the complexity check and the confirmation requirement.
			RuleFor(x => x.Password)
				.Matches(Constants.Environment.PasswordComplexityPattern)
				.WithMessage(Validation.InvalidPassword)
				.When(x => !string.IsNullOrEmpty(x.Password));

			// ConfirmPassword must be non-blank whenever Password is set; this rule does not
			// compare the two values.
			RuleFor(x => x.ConfirmPassword)
				.NotEmpty()
				.WithMessage(Validation.MandatoryField)
				.When(x => !string.IsNullOrEmpty(x.Password));
		}
	}
}
