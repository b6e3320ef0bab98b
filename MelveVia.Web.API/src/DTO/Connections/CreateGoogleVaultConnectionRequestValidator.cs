/*
 * Google Vault create requests reuse the shared create-connection validator; this class only
 * supplies the settings type and its validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateGoogleVaultConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    GoogleVaultConnectionSettingsDto>
{
    public CreateGoogleVaultConnectionRequestValidator(
        IValidator<GoogleVaultConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
