/*
 * Binds the shared create-connection validator to Exchange settings and passes the injected
 * settings validator through, adding no rules.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateExchangeConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    ExchangeConnectionSettingsDto>
{
    public CreateExchangeConnectionRequestValidator(
        IValidator<ExchangeConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
