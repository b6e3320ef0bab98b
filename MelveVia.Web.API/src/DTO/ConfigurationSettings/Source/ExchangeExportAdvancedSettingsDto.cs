/*
 * Binds the Exchange export advanced settings to the ExchangeNewVersionExportAdvanced model; every
 * property comes from the inherited base DTO.
 */
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using ObbeNo.Domain.ConfigurationModels.Domain;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    [DomainSettingsMap(typeof(ExchangeNewVersionExportAdvanced))]
    public class ExchangeExportAdvancedSettingsDto : BaseExchangeExportAdvancedSettingsDto
    {
        
    }
}
