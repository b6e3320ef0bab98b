/*
 * Holds one message's RFC 822 Message-ID and its labels as plain strings.
 */
namespace MelveVia.Migrate.Migration.Google.Vault
{
    public class MessageCSVMetaData
    {
        public string Rfc822MessageId { get; set; }
        public string Labels { get; set; }
    }
}
