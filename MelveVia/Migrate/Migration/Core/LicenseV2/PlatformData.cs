/*
 * Holds one licence platform entry. Its string properties start as empty strings rather than null,
 * and the expiry is stored as DateTime ticks.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    public class PlatformData
    {
        private string _source = string.Empty;

        private string _destination = string.Empty;

        private string _detailSource = string.Empty;

        private string _detailDestination = string.Empty;

        private long _expiryTicks;

        private LicenseType _licenseType;

        public PlatformData()
        {
        }

        public string Source { get => _source; set => _source = value; }
        public string Destination { get => _destination; set => _destination = value; }
        public string DetailSource { get => _detailSource; set => _detailSource = value; }
        public string DetailDestination { get => _detailDestination; set => _detailDestination = value; }
        public long ExpiryTicks { get => _expiryTicks; set => _expiryTicks = value; }
        public LicenseType LicenseType { get => _licenseType; set => _licenseType = value; }

        /// <summary>
        /// Built from the ticks each time it is read, with the day first in "dd-MM-yyyy". With the
        /// default ticks of 0, it shows DateTime.MinValue.
        /// </summary>
        public string Expiry => new DateTime(ExpiryTicks).ToString("dd-MM-yyyy");
    }
}
