/*
 * A hosted content item: raw bytes, a content type and an open bag of extra data. Unlike the
 * nested HostedContent used in message payloads, every field starts non-null here.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class HostedContent
    {
        private Dictionary<string, object> additionalData = new Dictionary<string, object>();
        /// <summary>
        /// Starts as an empty array and an empty string, so a new instance can be read without null
        /// checks. The setters still accept null.
        /// </summary>
        private byte[] contentBytes = new byte[0];
        private string contentType = string.Empty;

        public HostedContent()
        {
        }

        /// <summary>
        /// The setter replaces the dictionary itself rather than merging entries, so any references
        /// held to the old dictionary no longer reflect this object.
        /// </summary>
        public Dictionary<string, object> AdditionalData
        {
            get
            {
                return additionalData;
            }
            set
            {
                additionalData = value;
            }
        }

        public byte[] ContentBytes
        {
            get
            {
                return contentBytes;
            }
            set
            {
                contentBytes = value;
            }
        }

        public string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
            }
        }
    }
}
