/*
 * Validates Amazon storage connection update requests by passing the injected settings validator
 * to the generic update-request validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateAmazonStorageConnectionRequestValidator(IValidator<AmazonStorageConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<AmazonStorageConnectionSettingsDto>(settingsValidator)
{
}
