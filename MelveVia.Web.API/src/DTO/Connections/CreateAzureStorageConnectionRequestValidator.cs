/*
 * Azure Storage create requests reuse the shared create-connection validator; only the settings
 * type and its injected validator are supplied here.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateAzureStorageConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    AzureStorageConnectionSettingsDto>
{
    public CreateAzureStorageConnectionRequestValidator(
        IValidator<AzureStorageConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
