namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// The JSON content of a code-snippet attachment: the message it quotes and who sent it.
    /// </summary>
    public class TeamsChatMessageReference
    {
        public string MessageId { get; set; }

        public string MessagePreview { get; set; }

        public MessageSenderReference MessageSender { get; set; }

        public class MessageSenderReference
        {
            public UserReference User { get; set; }
        }

        public class UserReference
        {
            public string Id { get; set; }

            public string DisplayName { get; set; }
        }
    }
}
