/*
 * Validates Exchange connection update requests by passing the injected Exchange settings
 * validator to the generic update-request validator, adding no rules.
 */
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateExchangeConnectionRequestValidator(IValidator<ExchangeConnectionSettingsDto> settingsValidator)
    : UpdatePlatformConnectionRequestValidator<ExchangeConnectionSettingsDto>(settingsValidator)
{
}
