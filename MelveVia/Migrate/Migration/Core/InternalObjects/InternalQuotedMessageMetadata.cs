namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using System;

    /// <summary>
    /// Represents metadata about a quoted message, including update time and name.
    /// </summary>
    public class InternalQuotedMessageMetadata
    {
        /// <summary>
        /// Both fields stay null until set; null means no update time is known.
        /// </summary>
        private DateTimeOffset? _lastUpdateTimeDateTimeOffset;

        private string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalQuotedMessageMetadata"/> class.
        /// </summary>
        public InternalQuotedMessageMetadata()
        {
        }

        /// <summary>
        /// Gets or sets the Last Updated Date/time field of the quoted message.
        /// </summary>
        public DateTimeOffset? LastUpdateTimeDateTimeOffset
        {
            get { return _lastUpdateTimeDateTimeOffset; }
            set { _lastUpdateTimeDateTimeOffset = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
