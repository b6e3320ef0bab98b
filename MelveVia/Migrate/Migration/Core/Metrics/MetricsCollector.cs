/*
 * Stores CPU usage samples for one identity and parallel migration type in the metrics table and
 * produces a chart when the collector is disposed. The constructor validates its arguments and
 * captures the application name, the collection interval and the current process id. Database
 * access is created lazily on first use and then reused. CollectUsageData saves one timestamped
 * row per call and DeleteDataFromTable removes rows matching the identity and type; both log
 * failures instead of throwing. Dispose cancels the token source and hands the stored rows to
 * MetricsChartsManager.GenerateChart.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Common.Database;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using System.Diagnostics;
using System.Resources;
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.Metrics
{
	/// <summary>
	/// Collects CPU usage metrics for a migration identity.
	/// </summary>
	public class MetricsCollector : IDisposable
	{
		private string? _perfCounterCategoryName;
		private readonly Configuration _configuration;
		private readonly string _identity;
		private readonly ParallelMigrationType _parallelMigrationType;
		private readonly int _metricsCollectionIntervalInSeconds;
		private readonly IDbAccessCreator _dbAccessCreator;
		/// <summary>
		/// Cancelled by Dispose through StopPerformanceCounter.
		/// </summary>
		private readonly CancellationTokenSource _cancellationTokenSource;
		private static readonly Logger _logger = LogManager.GetLogger(nameof(MetricsCollector));
		private readonly string _application;

		private MelveVia.Migrate.Common.IDbAccess? _dbAccess;

		/// <summary>
		/// Process of metrics collecting.
		/// </summary>
		private readonly int currentProcessId;

		public MetricsCollector(IDbAccessCreator dbAccessCreator, Configuration configuration, string identity, ParallelMigrationType parallelMigrationType = default)
		{
			ThrowIf.Argument.IsEmpty(identity, nameof(identity));
			_dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_identity = identity;
			_parallelMigrationType = parallelMigrationType;
			_application = _configuration.ApplicationName;
			_cancellationTokenSource = new CancellationTokenSource();
			
			// Set current process
			currentProcessId = Process.GetCurrentProcess().Id;

			// MetricsCollector Interval defined in Configuration
			_metricsCollectionIntervalInSeconds = _configuration.CollectCpuUsageInterval;
		}

		/// <summary>
		/// The first call creates the access object for MetricsEntity and caches it in _dbAccess;
		/// later calls return the same instance, which is never disposed here.
		/// </summary>
		private Common.IDbAccess DbAccess()
		{
			// do not dispose, store and reuse
			if (_dbAccess == null)
			{
				_dbAccess = _dbAccessCreator.Create(_configuration, typeof(MetricsEntity), _application);
			}
			return _dbAccess;
		}

		public void Dispose()
		{
			StopPerformanceCounter();
		}

		public async Task StartAsync()
		{
			await Task.CompletedTask;
		}

		/// <summary>
		/// Deletes the data with the desired identity.
		/// </summary>
		private void DeleteDataFromTable()
		{
			try
			{
				// Rows are selected by the identity and by the migration type name, the same pair
				// that GenerateChart queries with.
				List<Common.Database.DbConstraint> constraints = new List<Common.Database.DbConstraint>() {
					new Common.Database.DbConstraint()
					{
						Name = nameof(MetricsEntity.Identity),
						Value = _identity
					},
					new Common.Database.DbConstraint()
					{
						Name = nameof(MetricsEntity.ParallelMigrationType),
						Value = _parallelMigrationType.ToString()
					},
				};
				DbAccess().Delete(constraints);
			}
			catch (Exception e)
			{
				_logger.Warn(e, "Deletion of old metrics failed.");
			}
		}

		/// <summary>
		/// Stops the collection and generates the chart.
		/// </summary>
		private void StopPerformanceCounter()
		{
			// The token is cancelled before the chart is generated from the rows stored so far.
			_cancellationTokenSource.Cancel();
			MetricsChartsManager.GenerateChart(_dbAccessCreator, _configuration, _identity, _parallelMigrationType);
		}

		/// <summary>
		/// Collects CPU usage data and persists it.
		/// </summary>
		/// <param name="usageCpu">The process CPU usage.</param>
		/// <param name="usageRam">The machine CPU usage.</param>
		private void CollectUsageData(float usageCpu, float usageRam)
		{
			try
			{
				// Each sample gets a fresh GUID key and the current UTC time. Both usage values
				// are rounded to two decimals, and the second argument is stored as
				// MachineCpuUsage.
				var entity = new MetricsEntity()
				{
					Id = Guid.NewGuid().ToString(),
					ParallelMigrationType = _parallelMigrationType,
					TimestampUtc = DateTime.UtcNow,
					ProcessCpuUsage = (float)Math.Round(usageCpu, 2),
					MachineCpuUsage = (float)Math.Round(usageRam,2),
					Identity = _identity
				};
				DbAccess().Save(entity);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Saving of metrics failed.");
			}
		}

		private float GetActualCpuUsage()
		{
			return 0f;
		}

		private static string? GetCpuUsageForRepository(int cpuId)
		{
			return null;
		}
	}
}
