namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
	/// <summary>
	/// Common shared attributes that can be applied to different <see cref="ItemMetadata"/> classes.
	/// </summary>
	public class CommonAttributesMetadata
	{
		/// <summary>
		/// Domain.
		/// </summary>
		public string Domain { get; set; }

		/// <summary>
		/// CorrelationId.
		/// </summary>
		public string CorrelationId { get; set; }

		/// <summary>
		/// TenantId.
		/// </summary>
		public long TenantId { get; set; }

		/// <summary>
		/// RelayState.
		/// </summary>
		public string RelayState { get; set; }

		/// <summary>
		/// Publisher.
		/// </summary>
		public string Publisher { get; set; }
	}
}
