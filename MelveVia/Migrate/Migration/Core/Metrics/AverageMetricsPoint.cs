/*
 * Accumulates CPU usage samples into one averaged chart point. AddPoint adds both usage values to
 * running sums and records the first and latest timestamps, the properties derive averages from
 * those totals, and Reset clears everything so the same instance can build the next point.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.Metrics
{
	public class AverageMetricsPoint
	{
		private DateTime? _firstPointTimestamp;
		private DateTime? _lastPointTimestamp;
		private double _processCpuUsage;
		private double _machineCpuUsage;
		private int _pointsCount;
		public DateTime AverageDateTime
		{
			get
			{
				if (PointsCounter <= 0)
				{
					return DateTime.MinValue;
				}
				if (PointsCounter == 1)
				{
					return _firstPointTimestamp!.Value;
				}
				// With two or more points the time is the midpoint of the first and last
				// timestamps, so samples at 10:00:00 and 10:00:10 average to 10:00:05.
				return new DateTime(_firstPointTimestamp!.Value.Ticks + ((_lastPointTimestamp!.Value.Ticks - _firstPointTimestamp!.Value.Ticks) / 2));
			}
		}

		public double AverageProcessCpuUsage
		{
			get
			{
				if (PointsCounter <= 0)
				{
					return 0;
				}
				if (_processCpuUsage > 0)
				{
					// The sum is divided by the count and rounded to two decimals: samples of 10,
					// 20 and 31 give 61 / 3 = 20.33, while a sum that is not positive yields 0.
					return Math.Round(_processCpuUsage / PointsCounter, 2);
				}
				return 0;
			}
		}

		public double AverageMachineCpuUsage
		{
			get
			{
				if (PointsCounter <= 0)
				{
					return 0;
				}
				if (_machineCpuUsage > 0)
				{
					return Math.Round(_machineCpuUsage / PointsCounter, 2);
				}
				return 0;
			}
		}

		public int PointsCounter => _pointsCount;

		private void IncreasePointCounter(int counter)
		{
			_pointsCount = counter;
		}

		public void AddPoint(double processCpuUsage, double machineCpuUsage, DateTime timestamp)
		{
			// Add first Point
			if (PointsCounter == 0)
			{
				_firstPointTimestamp = timestamp;
			}
			else // We keep only updating the last point afterwards
			{
				_lastPointTimestamp = timestamp;
			}
			_processCpuUsage += processCpuUsage;
			_machineCpuUsage += machineCpuUsage;
			IncreasePointCounter(PointsCounter + 1);
		}

		public void Reset()
		{
			IncreasePointCounter(0);
			_machineCpuUsage = 0;
			_processCpuUsage = 0;
			_lastPointTimestamp = null;
			_firstPointTimestamp = null;
		}
	}
}
