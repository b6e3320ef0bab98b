/*
 * Reports the current process RAM usage in bytes.
 */
namespace MelveVia.Migrate.Migration.Core.MetricsLogging.ProcessMetrics
{
    public interface IProcessRamUsageProvider
    {
        long GetCurrentRamUsageBytes();
    }
}
