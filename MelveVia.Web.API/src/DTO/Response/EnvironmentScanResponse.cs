/*
 * Extends the core EnvironmentScanModel with data for display: source and destination platform
 * names, the source icon and domain, configuration and project ids, an import summary, the item
 * types to scan, and whether any users to scan exist.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Web.API.DTO.Response
{
	public class EnvironmentScanResponse : EnvironmentScanModel
	{
		public string SourcePlatformName { get; set; } = string.Empty;
		public string DestinationPlatformName { get; set; } = string.Empty;
		public string ConfigurationName { get; set; } = string.Empty;
		public Guid ConfigurationId { get; set; }
		public Guid ProjectId { get; set; }
		public string ImportItemsSummary { get; set; } = string.Empty;
		public string SourceDomain { get; set; }
		public string SourcePlatformIcon { get; set; }

		public List<EntityTypeToScanDto> ItemTypes { get; set; } = [];

		/// <summary>
		/// Both are nullable, so a response can leave the import completion time and the imported
		/// count unset.
		/// </summary>
		public DateTime? ImportItemsCompletedOn { get; set; }
		public int? ImportedItemsCount { get; set; }

		public bool UsersToScanExists { get; set; }
	}
}
