/*
 * Plain data object for one stored CPU usage sample, carrying its key, identity, parallel
 * migration type, UTC timestamp and the process and machine CPU percentages.
 */
using MelveVia.Migrate.Common;
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Migration.Core.Metrics
{
	public class MetricsEntity
	{
		private string? _id;
		private ParallelMigrationType _parallelMigrationType;
		private DateTime _timestamp;
		private float _processCpuUsage;
		private float _machineCpuUsage;
		private string? _identity;

		public MetricsEntity()
		{ }

		/// <summary>
		/// Primary key of the row; MetricsCollector fills it with a new GUID string for every
		/// sample.
		/// </summary>
		[MelveVia.Migrate.Common.PrimaryKey(true, false, false)]
		public string? Id
        {
			get { return _id; }
			set {  _id = value; }
		}

		public ParallelMigrationType ParallelMigrationType
		{
			get { return _parallelMigrationType; }
			set { _parallelMigrationType = value; }
		}

		/// <summary>
		/// Set from DateTime.UtcNow when a sample is saved; the chart averages these times and
		/// formats them as HH:mm:ss.
		/// </summary>
		public DateTime TimestampUtc
        {
			get { return _timestamp; }
			set { _timestamp = value; }
		}

		public float ProcessCpuUsage
		{
			get { return _processCpuUsage; }
			set { _processCpuUsage = value; }
		}

		public float MachineCpuUsage
		{
			get { return _machineCpuUsage; }
			set { _machineCpuUsage = value; }
		}

		public string? Identity
        { 
			get { return _identity; } 
			set { _identity = value; }
		}
	}
}
