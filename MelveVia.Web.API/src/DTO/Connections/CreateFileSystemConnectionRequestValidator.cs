/*
 * File system create requests use the shared create-connection validator; no rules are declared
 * here beyond those of the base class.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateFileSystemConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    FileSystemConnectionSettingsDto>
{
    public CreateFileSystemConnectionRequestValidator(
        IValidator<FileSystemConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
