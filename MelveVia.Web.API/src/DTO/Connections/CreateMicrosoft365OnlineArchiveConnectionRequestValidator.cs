/*
 * Microsoft 365 online archive create requests reuse the shared create-connection validator,
 * closed over the online archive settings type.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class CreateMicrosoft365OnlineArchiveConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    Microsoft365OnlineArchiveSettingsDto>
{
    /// <summary>
    /// The settings validator goes straight to the base constructor.
    /// </summary>
    public CreateMicrosoft365OnlineArchiveConnectionRequestValidator(
        IValidator<Microsoft365OnlineArchiveSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
