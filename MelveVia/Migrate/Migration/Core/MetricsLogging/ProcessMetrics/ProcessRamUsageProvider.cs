/*
 * Reports the current process's working set in bytes; Refresh discards cached process values so
 * each call reads a fresh figure.
 */
namespace MelveVia.Migrate.Migration.Core.MetricsLogging.ProcessMetrics
{
	using System.Diagnostics;

	public class ProcessRamUsageProvider : IProcessRamUsageProvider
	{
		public ProcessRamUsageProvider()
		{ }

		public long GetCurrentRamUsageBytes()
		{
			var process = Process.GetCurrentProcess();
			process.Refresh();
			return process.WorkingSet64;
		}
	}
}
