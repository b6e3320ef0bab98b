/*
 * Google Cloud create requests reuse the shared create-connection validator, which receives the
 * injected Google Cloud settings validator as given.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateGoogleCloudConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    GoogleCloudConnectionSettingsDto>
{
    public CreateGoogleCloudConnectionRequestValidator(
        IValidator<GoogleCloudConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
