using Chilkat;

namespace MelveVia.Migrate.Migration.Imap
{
    /// <summary>
    /// One message found by the mail scan: its header as the server gave it (with the size and the
    /// number of attachments).
    /// </summary>
    public class EmailWrapper
    {
        public EmailWrapper(Email email)
        {
            Email = email;
        }

        public Email Email { get; }
    }
}
