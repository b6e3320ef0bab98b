/*
 * Settings object whose defaults are 15 minutes, 2 minutes and 30 seconds, matching each
 * property's unit suffix.
 */
namespace MelveVia.Grpc.Common.Configs
{
    public class ServiceAuthConfig
    {
        public int ExpirationMinutes { get; set; } = 15;

        public int PreEmptiveRenewalMinutes { get; set; } = 2;

        public int SecretReloadCooldownSeconds { get; set; } = 30;
    }
}
