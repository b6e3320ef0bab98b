/*
 * Zimbra create requests use the shared create-connection validator, handing the injected Zimbra
 * settings validator to the base.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateZimbraConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    ZimbraConnectionSettingsDto>
{
    public CreateZimbraConnectionRequestValidator(
        IValidator<ZimbraConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
