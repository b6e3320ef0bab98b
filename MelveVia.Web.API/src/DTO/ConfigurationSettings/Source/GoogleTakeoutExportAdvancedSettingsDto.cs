/*
 * Binds the Google Takeout export settings DTO to GoogleTakeoutExportAdvancedSettings, carrying a
 * temporary storage path, an mbox file list and a quarantine switch.
 */
using MelveVia.Web.API.Attributes;
using System.Collections.Generic;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    [DomainSettingsMap(typeof(GoogleTakeoutExportAdvancedSettings))]
    public class GoogleTakeoutExportAdvancedSettingsDto
    {
        [DomainSettingsMap(nameof(TemporaryLocalStorage))]
        public string TemporaryLocalStorage { get; set; }

        [DomainSettingsMap(nameof(IncludedMboxFiles))]
        public List<string> IncludedMboxFiles { get; set; }

        [DomainSettingsMap(nameof(AlwaysProcessQuarantineMbox))]
        public bool? AlwaysProcessQuarantineMbox { get; set; }
    }
}
