/*
 * Declares the hosted Exchange advanced export settings DTO, which adds no members to its base and
 * only binds the class to the HostedExchangeExportAdvanced domain type.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(HostedExchangeExportAdvanced))]
public class HostedExchangeExportAdvancedSettingsDto : BaseExchangeExportAdvancedSettingsDto
{
}
