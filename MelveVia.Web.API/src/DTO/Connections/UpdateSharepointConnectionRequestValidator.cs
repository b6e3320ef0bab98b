/*
 * Validates SharePoint connection update requests by passing the injected SharePoint settings
 * validator to the generic update-request validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateSharepointConnectionRequestValidator(IValidator<SharepointConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<SharepointConnectionSettingsDto>(settingsValidator)
{
}
