using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    /// <summary>
    /// This model comes from ObbeNo.Domain.ConfigurationModels, not the .Domain sub-namespace
    /// that most other sources use.
    /// </summary>
    [DomainSettingsMap(typeof(GoogleCloudStorageExportAdvanced))]
    public class GoogleCloudStorageExportAdvancedSettingsDto
    {
        [DomainSettingsMap(nameof(PageSize))]
        public int? PageSize { get; set; }

        [DomainSettingsMap(nameof(DecryptionKeyFilePath))]
        public string DecryptionKeyFilePath { get; set; }
    }
}
