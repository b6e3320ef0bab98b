/*
 * Plain mutable record of one message's identifiers, text, sender, optional time and reply flag,
 * and attachment ids.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class InternalSpacesRehydrationMessage
    {
        public string Id { get; set; }
        public string ThreadId { get; set; }
        public string Text { get; set; }
        public string Sender { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public bool? IsThreadReply { get; set; }
        /// <summary>
        /// Starts null; no empty list is created.
        /// </summary>
        public List<string> AttachmentIds { get; set; }
    }
}
