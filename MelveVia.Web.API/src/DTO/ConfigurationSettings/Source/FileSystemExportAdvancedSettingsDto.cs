/*
 * Pairs an empty file system export settings DTO, bound to FileSystemExportAdvanced, with a
 * FluentValidation validator.
 */
using FluentValidation;
using ObbeNo.Domain.ConfigurationModels.Domain;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    [DomainSettingsMap(typeof(FileSystemExportAdvanced))]
    public class FileSystemExportAdvancedSettingsDto
    {
    }

    public class FileSystemExportAdvancedSettingsDtoValidator : AbstractValidator<FileSystemExportAdvancedSettingsDto>
    {
        /// <summary>
        /// No rules are added, so validation of any instance reports no errors.
        /// </summary>
        public FileSystemExportAdvancedSettingsDtoValidator()
        {
        }
    }
}
