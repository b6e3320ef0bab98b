/*
 * Amazon Storage create requests are checked by the shared create-connection validator; this
 * subclass declares no rules of its own.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateAmazonStorageConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    AmazonStorageConnectionSettingsDto>
{
    /// <summary>
    /// AmazonStorageConnectionSettingsDtoValidator implements this parameter's type.
    /// </summary>
    public CreateAmazonStorageConnectionRequestValidator(
        IValidator<AmazonStorageConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
