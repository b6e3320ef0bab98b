/*
 * Reports a license key with its status and messages, optional per-domain usage in Data, a trial
 * flag and an optional destination platform.
 */
using ObbeNo.Domain.License;
using MelveVia.Migrate.Migration.Core;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response
{
    public class LicenseDomainInfoDto
    {
        public string Domain { get; set; }

        public int UsedCount { get; set; }

        public int MaxCount { get; set; }

        public List<LicensePlatformInfoDto> Platforms { get; set; } = new();
    }

    public class LicenseInfoResponse
    {
        /// <summary>
        /// Key, LicenseMessage and DomainInfo have no initialisers and default to null.
        /// </summary>
        public string Key { get; set; }

        public LicenseStatus State { get; set; }

        public string LicenseMessage { get; set; }

        public string DomainInfo { get; set; }

        public LicenseDomainInfoDto? Data { get; set; }

        public bool Trial { get; set; }

        public string DomainName { get; set; } = string.Empty;

        /// <summary>
        /// Written by enum name rather than number. A null value leaves the platform unset.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationPlatformImport? DestinationPlatform { get; set; }
    }
}
