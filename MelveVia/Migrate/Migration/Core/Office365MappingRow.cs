/*
 * Holds one row of processed Office 365 export data as four plain string properties: source id,
 * destination id, MIME type and original location.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    // Type that matches the structure of processed Office365 export data
    public sealed class Office365MappingRow
    {
        /// <summary>
        /// Every field starts as an empty string rather than null, so a row that is read before
        /// being filled returns empty text.
        /// </summary>
        private string sourceId = string.Empty;
        private string destinationId = string.Empty;
        private string mimeType = string.Empty;
        private string originalLocation = string.Empty;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Office365MappingRow()
        {
        }

        public string SourceId
        {
            get { return sourceId; }
            set { sourceId = value; }
        }

        public string DestinationId
        {
            get { return destinationId; }
            set { destinationId = value; }
        }

        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }

        public string OriginalLocation
        {
            get { return originalLocation; }
            set { originalLocation = value; }
        }
    }
}
