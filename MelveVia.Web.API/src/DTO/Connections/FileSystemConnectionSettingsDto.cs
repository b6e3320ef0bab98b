using FluentValidation;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a file system source: how its documents and their permissions are taken.
/// </summary>
public class FileSystemConnectionSettingsDto : IConnectionSettingsDto
{
    public bool MigrateTopLevelFolder { get; set; }

    public bool SetMigratingUserAsOwner { get; set; }

    public DocumentEmailSharingType FileSystemDocumentSharing { get; set; }

    public List<string> ExcludedAccountPermissions { get; set; } = [];

    public bool ResolveEmailAddresses { get; set; }
}

/// <summary>
/// Validator for the <see cref="FileSystemConnectionSettingsDto"/> class.
/// </summary>
public class FileSystemConnectionSettingsDtoValidator : AbstractValidator<FileSystemConnectionSettingsDto>
{
    public FileSystemConnectionSettingsDtoValidator()
    {
        RuleFor(x => x.FileSystemDocumentSharing).IsInEnum().WithMessage("Document sharing type is invalid.");
    }
}
