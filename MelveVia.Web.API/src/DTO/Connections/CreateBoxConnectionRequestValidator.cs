/*
 * Box create requests go through the shared create-connection validator, closed over the Box
 * settings type with no extra rules.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateBoxConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    BoxConnectionSettingsDto>
{
    public CreateBoxConnectionRequestValidator(
        IValidator<BoxConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
