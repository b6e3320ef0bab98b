/*
 * Default settings for the primary service: unsigned process and batch limits that cannot go
 * negative, SSL validation, allocation and upgrade switches, and a Redis location string.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class PrimaryServiceSettingsDefaults
    {
        public uint MaxMigrationProcessesPerService { get; set; }

        public bool ValidateSslCerts { get; set; }

        public bool AllocateMigrationItemsBusyFirst { get; set; }

        public bool AutoUpgradeOutdatedSecondaryServices { get; set; }

        public uint MaxConcurrentBatches { get; set; }

        public string RedisLocation { get; set; }
        
        public bool RunSecondaryService { get; set; }
    }
}
