/*
 * IMAP create requests use the shared create-connection validator; the IMAP settings validator is
 * handed to the base unchanged.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateImapConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    ImapConnectionSettingsDto>
{
    public CreateImapConnectionRequestValidator(
        IValidator<ImapConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
