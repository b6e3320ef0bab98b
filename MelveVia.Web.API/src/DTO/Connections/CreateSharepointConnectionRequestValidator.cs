/*
 * SharePoint create requests reuse the shared create-connection validator; this subclass only
 * fixes the settings type and validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateSharepointConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    SharepointConnectionSettingsDto>
{
    public CreateSharepointConnectionRequestValidator(
        IValidator<SharepointConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
