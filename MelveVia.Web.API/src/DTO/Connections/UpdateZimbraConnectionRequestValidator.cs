/*
 * Validates Zimbra connection update requests by passing the injected Zimbra settings validator to
 * the generic update-request validator, adding no rules.
 */
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateZimbraConnectionRequestValidator(IValidator<ZimbraConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<ZimbraConnectionSettingsDto>(settingsValidator)
{
}
