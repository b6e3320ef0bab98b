using Microsoft.AspNetCore.Identity;
using FluentValidation;
using ObbeNo.Localization;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to change a user's password.
/// </summary>
public class ChangePasswordRequest
{
    /// <summary>
    /// Gets or sets the current password of the user.
    /// </summary>
    public string CurrentPassword { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the new password that the user wants to set.
    /// </summary>
    public string NewPassword { get; set; } = string.Empty;
}

/// <summary>
/// Validates instances of <see cref="ChangePasswordRequest"/>.
/// </summary>
public class ChangePasswordRequestValidator : AbstractValidator<ChangePasswordRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ChangePasswordRequestValidator"/> class.
    /// </summary>
    public ChangePasswordRequestValidator()
    {
        // Only presence is checked for the current password. Strength rules apply to the new one
        // alone.
        RuleFor(x => x.CurrentPassword)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "CurrentPassword"));

        // A blank new password fails NotEmpty first. A non-blank one must also match the shared
        // strength pattern, which has its own localized message.
        RuleFor(x => x.NewPassword)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "NewPassword"))
            .Matches(MvvmValid.ValidPasswordStrengthRegEx).WithMessage(Validation.InvalidPassword);
    }
}
