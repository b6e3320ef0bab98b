/*
 * Subclasses the Chilkat IMAP client and re-declares its connect, login, mailbox listing,
 * selection, search and fetch calls with new, each forwarding its arguments unchanged to the base
 * method. Two helpers read a mailbox name or message id from a result collection by index. IMAP
 * itself requires a mailbox to be selected before searching or fetching by UID.
 */
using Chilkat;

namespace MelveVia.Migrate.Migration.Core
{
    public class ImapWrapper : Chilkat.Imap
    {
        public ImapWrapper() { }

        /// <summary>
        /// Static, so every ImapWrapper instance unlocks through this same Global object.
        /// </summary>
        private static readonly Global env = new Global();
        public bool UnlockComponent(string unlockCode)
        {
            return env.UnlockBundle(unlockCode);
        }
        public new bool IsLoggedIn()
        {
            return base.IsLoggedIn();
        }
        public new bool IsConnected()
        {
            return base.IsConnected();
        }
        public new bool Connect(string address)
        {
            return base.Connect(address);
        }
        public new bool Login(string name, string password)
        {
            return base.Login(name, password);
        }
        public new Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            return base.ListMailboxes(reference, wildcardedMailbox);
        }
        public string GetMailboxName(Mailboxes mailboxes, int index)
        {
            return mailboxes.GetName(index);
        }
        public new bool SelectMailbox(string folderName)
        {
            return base.SelectMailbox(folderName);
        }
        /// <summary>
        /// The bool goes straight to Chilkat, where true means imapUid is a UID and false means it
        /// is a sequence number.
        /// </summary>
        public new Email FetchSingle(uint imapUid, bool val)
        {
            return base.FetchSingle(imapUid, val);
        }
        public new Email FetchSingleHeader(uint imapUid, bool val)
        {
            return base.FetchSingleHeader(imapUid, val);
        }
        public new EmailBundle FetchBundle(MessageSet downloadSet)
        {
            return base.FetchBundle(downloadSet);
        }
        /// <summary>
        /// With uids true the returned set holds UIDs, which is what FetchSingle and
        /// FetchSingleHeader then need with their bool set to true.
        /// </summary>
        public new MessageSet Search(string filter, bool uids)
        {
            return base.Search(filter, uids);
        }
        /// <summary>
        /// Index is zero-based; the value is a UID only if the set came from a search run with uids
        /// true.
        /// </summary>
        public uint GetUid(MessageSet set, int index)
        {
            return set.GetId(index);
        }
    }
}
