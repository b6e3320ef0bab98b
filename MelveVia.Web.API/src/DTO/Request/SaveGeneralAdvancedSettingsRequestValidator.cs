/*
 * Requires a non-empty configuration id and a non-null GeneralAdvancedSettingsDto. The DTO's own
 * fields are not checked here.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class SaveGeneralAdvancedSettingsRequestValidator : AbstractValidator<SaveGeneralAdvancedSettingsRequest>
{
    public SaveGeneralAdvancedSettingsRequestValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");

        RuleFor(r => r.GeneralAdvancedSettings)
            .NotNull()
            .WithMessage("General advanced settings are required.");
    }
}
