/*
 * Hosted Microsoft Exchange create requests use the shared create-connection validator, typed to
 * the hosted Exchange settings with no extra rules.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class CreateHostedMicrosoftExchangeConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    HostedMicrosoftExchangeSettingsDto>
{
    public CreateHostedMicrosoftExchangeConnectionRequestValidator(
        IValidator<HostedMicrosoftExchangeSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
