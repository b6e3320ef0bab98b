/*
 * Starts running an async metrics action on a given period, with a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.MetricsLogging
{
    public interface IPeriodicMetricsScheduler
    {
        void Start(Func<Task> metricsAction, TimeSpan period, CancellationToken cancellationToken);
    }
}
