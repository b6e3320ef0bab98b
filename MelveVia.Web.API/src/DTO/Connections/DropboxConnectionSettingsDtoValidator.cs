using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Validator for the <see cref="DropboxConnectionSettingsDto"/> class, which the Dropbox create
/// and update request validators take; the authorisation code is checked by the controller.
/// </summary>
public class DropboxConnectionSettingsDtoValidator : AbstractValidator<DropboxConnectionSettingsDto>
{
    public DropboxConnectionSettingsDtoValidator()
    {
        RuleFor(x => x.TeamAdminEmailAddress).NotEmpty().WithMessage("Team admin email address is required.");
        RuleFor(x => x.TestUserName).NotEmpty().WithMessage("Test username is required.");
    }
}
