/*
 * Runs an asynchronous action repeatedly in the background, waiting the given period after each
 * run ends, until the token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging
{
	public class PeriodicMetricsScheduler : IPeriodicMetricsScheduler
	{
		public PeriodicMetricsScheduler()
		{}

		public void Start(Func<Task> metricsAction, TimeSpan period, CancellationToken cancellationToken)
		{
			// Start returns at once and the task is discarded, so the caller cannot await the
			// loop.
			_ = Task.Factory.StartNew(async () =>
			{
				while (!cancellationToken.IsCancellationRequested)
				{
					await metricsAction();
					try
					{
						// Cancelling the token during the wait ends the loop without another run.
						await Task.Delay(period, cancellationToken);
					}
					catch (TaskCanceledException)
					{
						//swallow - just informs us that our delay was cancelled
						break;
					}
				}
			},
			cancellationToken);
		}
	}
}
