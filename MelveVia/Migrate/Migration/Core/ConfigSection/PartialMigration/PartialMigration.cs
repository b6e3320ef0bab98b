/*
 * Holds a partial-migration switch and three case-insensitive sets of item ids for mails,
 * documents and chats that callers fill and empty. Clear resets the three sets without touching
 * Enabled.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.ConfigSection.PartialMigration
{
    public class PartialMigration
    {
        /// <summary>
        /// Public string constants not read inside this class; they expose the element names
        /// MailId, DocumentId and ChatId to other code.
        /// </summary>
        public const string MAIL_ID_ELEMENT = "MailId";

        public const string DOCUMENT_ID_ELEMENT = "DocumentId";

        public const string CHAT_ID_ELEMENT = "ChatId";

        private bool _enabled;
        /// <summary>
        /// InvariantCultureIgnoreCase makes "AbC" and "abc" one entry: adding the second returns
        /// false and Count stays 1.
        /// </summary>
        private HashSet<string> _mails = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private HashSet<string> _documents = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private HashSet<string> _chats = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public PartialMigration()
        {
        }

        /// <summary>
        /// Only Enabled carries PartialMigrationAttribute; the three sets do not.
        /// </summary>
        [PartialMigrationAttribute]
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>
        /// The setter swaps in the caller's set along with that set's own comparer.
        /// Case-insensitive matching therefore holds only if the new set was built with one; the
        /// same applies to Documents and Chats.
        /// </summary>
        public HashSet<string> Mails
        {
            get => _mails;
            set => _mails = value;
        }

        public HashSet<string> Documents
        {
            get => _documents;
            set => _documents = value;
        }

        public HashSet<string> Chats
        {
            get => _chats;
            set => _chats = value;
        }

        /// <summary>
        /// Empties the three current sets in place, keeping the same instances, and leaves Enabled
        /// as is. It throws NullReferenceException if any set was assigned null.
        /// </summary>
        public void Clear()
        {
            Mails.Clear();
            Documents.Clear();
            Chats.Clear();
        }
    }
}
