/*
 * Pairs a source space id with the id of its last message entry.
 */
namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    public class GoogleSpaceRehydrationMessageIdentifier
    {
        public string SourceSpaceId { get; set; }
        public string LastMessageEntryId { get; set; }
    }
}
