/*
 * Secondary service defaults: an unsigned process limit and an SSL validation switch.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class SecondaryServiceSettingsDefaults
    {
        public uint MaxMigrationProcessesPerService { get; set; }

        public bool ValidateSslCerts { get; set; }
    }
}
