/*
 * Reuses every base Exchange import setting unchanged but maps them to
 * ExchangeNewVersionImportAdvanced.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings.Destination;

using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using ObbeNo.Domain.ConfigurationModels.Domain;

[DomainSettingsMap(typeof(ExchangeNewVersionImportAdvanced))]
public class ExchangeImportAdvancedSettingsDto : BaseExchangeImportAdvancedSettingsDto
{
}
