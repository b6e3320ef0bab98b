/*
 * PST archive create requests go through the shared create-connection validator, with the PST
 * archive settings type and its validator.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreatePstArchiveConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    PstArchiveConnectionSettingsDto>
{
    public CreatePstArchiveConnectionRequestValidator(
        IValidator<PstArchiveConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
