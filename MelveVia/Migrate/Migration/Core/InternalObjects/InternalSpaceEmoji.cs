namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Represents the emojis in spaces and threads from Google Chat.
    /// </summary>
    public class InternalSpaceEmoji
    {
        // Custom emoji. To obtain a unique key for a custom emoji, check its
        // EmojiName and Uid together.
        private InternalCustomEmoji _emojiName;

        // Unicode string, such as U+1F600 for emojis.
        private string _unicode;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSpaceEmoji"/> class.
        /// </summary>
        public InternalSpaceEmoji()
        {
        }

        /// <summary>
        /// Gets or sets a custom emoji.
        /// </summary>
        public InternalCustomEmoji InternalCustomEmoji
        {
            get { return _emojiName; }
            set { _emojiName = value; }
        }

        /// <summary>
        /// Gets or sets the unicode emoji.
        /// </summary>
        public string Unicode
        {
            get { return _unicode; }
            set { _unicode = value; }
        }
    }
}
