/*
 * Defines a mail archive export settings DTO with no properties, bound to
 * MailArchiveExportAdvancedSettings, and a FluentValidation validator with no rules, so any
 * instance passes validation.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using FluentValidation;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(MailArchiveExportAdvancedSettings))]
public class MailArchiveExportAdvancedSettingsDto
{
}

public class MailArchiveExportAdvancedSettingsDtoValidator : AbstractValidator<MailArchiveExportAdvancedSettingsDto>
{
    public MailArchiveExportAdvancedSettingsDtoValidator()
    {
    }
}
