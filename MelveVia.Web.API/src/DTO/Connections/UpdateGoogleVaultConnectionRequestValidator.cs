/*
 * Validates Google Vault connection update requests by passing the injected settings validator to
 * the generic update-request validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateGoogleVaultConnectionRequestValidator(IValidator<GoogleVaultConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<GoogleVaultConnectionSettingsDto>(settingsValidator)
{
}
