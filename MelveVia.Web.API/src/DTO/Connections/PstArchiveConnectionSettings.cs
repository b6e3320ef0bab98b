/*
 * Defines the settings carried for a PST archive connection and a validator for them. The
 * `required` members must be set when the object is created, and the validator then rejects blank
 * text and null lists.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections
{
    public class PstArchiveConnectionSettingsDto : IConnectionSettingsDto
    {
        public required string ArchiveLabel { get; set; }
        public required List<NameValueStringPair> PstSpecialFolderNames { get; set; }
        public PstArchiveNaming ArchiveLabelMethod { get; set; }
        public required List<string> ExcludedItemClasses { get; set; }
        public required string PstEncoding { get; set; }
        public required bool AutoGenerateMissingMessageIds { get; set; }
        public required bool AllowDuplicateMessages { get; set; }
        public required bool IncludeFoldersWithMissingContainerIds { get; set; }
        public required bool MigrateDrafts { get; set; }
    }

    public class PstArchiveConnectionSettingsValidator : AbstractValidator<PstArchiveConnectionSettingsDto>
    {
        public PstArchiveConnectionSettingsValidator()
        {
            // NotEmpty rejects null, empty and whitespace strings, while the lists only need
            // NotNull, so an empty list passes; the naming method and the flags are not checked.
            RuleFor(a => a.ArchiveLabel).NotEmpty().WithMessage("Archive Label must not be empty");
            RuleFor(a => a.PstSpecialFolderNames).NotNull().WithMessage("Pst Folders must be set");
            RuleFor(a => a.ExcludedItemClasses).NotNull().WithMessage("Excluded item classes must be set");
            RuleFor(a => a.PstEncoding).NotEmpty().WithMessage("Pst encoding must be set");
        }
    }
}
