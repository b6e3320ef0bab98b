namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
	/// <summary>
	/// Metadata holding job related information.
	/// </summary>
	public class JobCompletedMetadata : CommonAttributesMetadata
	{
		/// <summary>
		/// Job type.
		/// </summary>
		public MigrationJobType JobType { get; set; }
	}
}
