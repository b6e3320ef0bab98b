/*
 * Holds one domain's license figures as plain settable properties with no checks between them, so
 * UsedCount may exceed MaxCount.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    /// <summary>
    /// Per-domain license counts and platforms; Platforms starts null until set.
    /// </summary>
    public class DomainLicenseData
    {
        /// <summary>
        /// Starts empty rather than null, so Domain reads as empty until assigned.
        /// </summary>
        private string _domain = string.Empty;

        /// <summary>
        /// Both counts start at zero and accept any int.
        /// </summary>
        private int _usedCount;

        private int _maxCount;
        private List<PlatformData> _platforms;

        public DomainLicenseData()
        {
        }

        public string Domain { get => _domain; set => _domain = value; }
        public int UsedCount { get => _usedCount; set => _usedCount = value; }
        public int MaxCount { get => _maxCount; set => _maxCount = value; }
        public List<PlatformData> Platforms { get => _platforms; set => _platforms = value; }
        public AccountBalance ExpirationStatus { get; set; }
    }
}
