namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Represents a custom emoji.
    /// </summary>
    public class InternalCustomEmoji
    {
        /// <summary>
        /// Each field stays null until set; the class has no store link and is only carried inside
        /// other records.
        /// </summary>
        private string _uid;

        private string _name;

        private string _emojiName;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalCustomEmoji"/> class.
        /// </summary>
        public InternalCustomEmoji()
        {
        }

        /// <summary>
        /// Gets or sets the uid of the custom emoji.
        /// </summary>
        public string Uid
        {
            // Per the note in InternalSpaceEmoji, a custom emoji is identified by Uid and
            // EmojiName together, not by either one alone.
            get { return _uid; }
            set { _uid = value; }
        }

        /// <summary>
        /// Gets or sets the Name of the custom emoji.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the EmojiName of the custom emoji.
        /// </summary>
        public string EmojiName
        {
            get { return _emojiName; }
            set { _emojiName = value; }
        }
    }
}
