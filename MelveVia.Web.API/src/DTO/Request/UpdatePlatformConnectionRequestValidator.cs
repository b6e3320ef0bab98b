/*
 * Base validator for generic connection update requests. The ID must be positive and the name
 * non-empty, and the settings are checked by the validator passed in. The protected constructor
 * means a derived class must supply that settings validator.
 */
using MelveVia.Web.API.DTO.Connections;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UpdatePlatformConnectionRequestValidator<TConnectionSettingsDto> : AbstractValidator<UpdatePlatformConnectionRequest<TConnectionSettingsDto>> where TConnectionSettingsDto : IConnectionSettingsDto
    {
        protected UpdatePlatformConnectionRequestValidator(IValidator<TConnectionSettingsDto> settingsValidator)
        {
            RuleFor(e => e.Id)
                .GreaterThan(0);

            RuleFor(e => e.Name)
                .NotEmpty();

            RuleFor(e => e.Settings).SetValidator(settingsValidator);
        }
    }
}
