/*
 * Google Workspace create requests reuse the shared create-connection validator, closed over the
 * Workspace settings type and adding no further rules.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateGoogleWorkspaceConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    GoogleWorkspaceConnectionSettingsDto>
{
    public CreateGoogleWorkspaceConnectionRequestValidator(
        IValidator<GoogleWorkspaceConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
