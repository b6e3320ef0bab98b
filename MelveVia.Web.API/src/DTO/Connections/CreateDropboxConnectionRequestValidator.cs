/*
 * Dropbox create requests use the shared create-connection validator; the injected settings
 * validator goes straight to the base constructor.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateDropboxConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    DropboxConnectionSettingsDto>
{
    public CreateDropboxConnectionRequestValidator(
        IValidator<DropboxConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
