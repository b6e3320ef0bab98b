/*
 * Google Takeout create requests are validated by the shared create-connection base, given the
 * Google Takeout settings type and validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateGoogleTakeoutConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    GoogleTakeoutConnectionSettingsDto>
{
    public CreateGoogleTakeoutConnectionRequestValidator(
        IValidator<GoogleTakeoutConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
