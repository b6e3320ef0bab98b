namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
	/// <summary>
	/// Run statistics counters.
	/// </summary>
	public class MetadataStatistic
	{
		/// <summary>
		/// Total counter.
		/// </summary>
		public long TotalCount { get; set; }

		/// <summary>
		/// Success counter.
		/// </summary>
		public long SuccessCount { get; set; }

		/// <summary>
		/// Failed counter.
		/// </summary>
		public long FailedCount { get; set; }
	}
}
