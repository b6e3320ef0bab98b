/*
 * Validates a save-general-settings request, failing with its own message when ConfigurationId is
 * Guid.Empty or GeneralSettings is null.
 */
namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class SaveGeneralSettingsRequestValidator : AbstractValidator<SaveGeneralSettingsRequest>
{
    public SaveGeneralSettingsRequestValidator()
    {
        RuleFor(e => e.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");

        RuleFor(e => e.GeneralSettings)
            .NotNull().WithMessage("General Settings is required.");
    }
}
