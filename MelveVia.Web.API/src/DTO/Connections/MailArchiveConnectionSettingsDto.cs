/*
 * Holds mail archive connection settings and validates them: how the archive label is chosen, the
 * label itself, the archive format, special folder name pairs, and whether missing message IDs are
 * generated. IsInEnum rejects numeric values that match no defined enum member.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class MailArchiveConnectionSettingsDto : IConnectionSettingsDto
{
    public required FileSystemArchiveDestinationFolderType ArchiveLabelMethod { get; set; }
    public required string ArchiveLabel { get; set; }
    public required FileSystemArchiveFormatType MailArchiveFormatType { get; set; }
    /// <summary>
    /// required only forces assignment in the initializer, so null can still be assigned here; the
    /// NotNull rule below catches it.
    /// </summary>
    public required List<NameValueStringPair> SpecialFolderNames { get; set; }
    public required bool AutoGenerateMissingMessageIds { get; set; }
}

public class MailArchiveConnectionSettingsValidator : AbstractValidator<MailArchiveConnectionSettingsDto>
{
    public MailArchiveConnectionSettingsValidator()
    {
        RuleFor(x => x.ArchiveLabelMethod)
            .IsInEnum().WithMessage("Archive Label Method is required.");

        RuleFor(x => x.ArchiveLabel)
            .NotEmpty().WithMessage("Archive Label is required.");

        RuleFor(x => x.MailArchiveFormatType)
            .IsInEnum().WithMessage("Mail Archive Format Type is required.");

        // Only null fails, so an empty list passes.
        RuleFor(x => x.SpecialFolderNames)
            .NotNull().WithMessage("Special Folder Names are required.");

        // A non-nullable bool is never null, so this rule accepts both true and false.
        RuleFor(x => x.AutoGenerateMissingMessageIds)
            .NotNull().WithMessage("Auto Generate Missing Message IDs is required.");
    }
}
