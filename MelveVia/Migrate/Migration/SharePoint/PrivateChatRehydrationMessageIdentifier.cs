/*
 * Plain data holder pairing two settable string identifiers, with no validation or behaviour of
 * its own.
 */
namespace MelveVia.Migrate.Migration.SharePoint
{
    public class PrivateChatRehydrationMessageIdentifier
    {
        public PrivateChatRehydrationMessageIdentifier()
        {
        }

        public string LatestMessageEntryId { get; set; }

        public string RehydrationMessageId { get; set; }
    }
}
