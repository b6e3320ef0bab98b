/*
 * Mail archive create requests are checked by the shared create-connection validator, typed to the
 * mail archive settings class.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class CreateMailArchiveConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    MailArchiveConnectionSettingsDto>
{
    /// <summary>
    /// The injected validator is passed as given to the base constructor.
    /// </summary>
    public CreateMailArchiveConnectionRequestValidator(
        IValidator<MailArchiveConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
