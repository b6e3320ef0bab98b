/*
 * Validates Microsoft 365 online archive connection update requests by passing the injected
 * settings validator to the generic update-request validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateMicrosoft365OnlineArchiveConnectionRequestValidator(IValidator<Microsoft365OnlineArchiveSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<Microsoft365OnlineArchiveSettingsDto>(settingsValidator)
{
}
