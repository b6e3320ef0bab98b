/*
 * Pairs a source item ID with its destination ID and MIME type, all defaulting to empty strings.
 */
namespace MelveVia.Migrate.Migration.Core
{
	public class DocumentMappingEntry
	{
		public string SourceId { get; set; } = string.Empty;

		public string DestinationId { get; set; } = string.Empty;

		public string MimeType { get; set; } = string.Empty;
	}
}
