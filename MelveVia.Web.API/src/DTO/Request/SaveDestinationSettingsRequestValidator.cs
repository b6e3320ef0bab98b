/*
 * Requires a non-empty configuration id and a non-null settings object. Any content passes,
 * including the default empty object.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class SaveDestinationSettingsRequestValidator : AbstractValidator<SaveDestinationSettingsRequest>
{
    public SaveDestinationSettingsRequestValidator()
    {
        RuleFor(r => r.ConfigurationId)
            .NotEmpty()
            .WithMessage("Configuration Id is required.");

        RuleFor(r => r.DestinationAdvancedSettings)
            .NotNull()
            .WithMessage("Destination advanced settings are required.");
    }
}
