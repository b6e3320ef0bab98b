/*
 * Validates Microsoft 365 connection update requests by passing the injected Microsoft 365
 * settings validator to the generic update-request validator, adding no rules.
 */
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateMicrosoft365ConnectionRequestValidator(IValidator<Microsoft365ConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<Microsoft365ConnectionSettingsDto>(settingsValidator)
{
}
